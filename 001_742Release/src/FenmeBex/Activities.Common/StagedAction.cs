namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// How actions that work through many items split their work. The actions web application answers each call in
    /// one go (no stage of the workflow waits on it), so stages are off; pages of items are read RowLimit at a time.
    /// </summary>
    public static class StagedAction
    {
        public const int RowLimit = 200;

        public const int StageTimeLimitInSec = 90;

        public static bool UseStages
        {
            get { return false; }
        }
    }
}
