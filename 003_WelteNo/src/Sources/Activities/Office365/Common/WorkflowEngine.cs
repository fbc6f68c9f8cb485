/*
 * Selects a workflow engine version, V2010 or V2013, with default numbering.
 */
namespace WelteNo
{
    public enum WorkflowEngine
    {
        V2010, V2013
    }
}
