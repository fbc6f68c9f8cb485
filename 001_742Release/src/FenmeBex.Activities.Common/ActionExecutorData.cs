/*
 * Plain generic holder pairing an input of type T with data of type V, no logic.
 */
namespace FenmeBex.Activities.Common
{
    public class TaskActionInput<T, V>
    {
        public T Input { get; set; }
        public V Data { get; set; }

    }
}
