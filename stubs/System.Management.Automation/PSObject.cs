// Stand-in for System.Management.Automation.PSObject (PowerShell; it does not run on Mono): an object of the pipeline.
namespace System.Management.Automation
{
    public class PSObject
    {
        private readonly object baseObject;

        public PSObject(object obj)
        {
            baseObject = obj;
        }

        public override string ToString()
        {
            return baseObject == null ? string.Empty : baseObject.ToString();
        }
    }
}
