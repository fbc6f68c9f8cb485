// Stand-in for System.Management.Automation.Runspaces.Runspace (PowerShell; it does not run on Mono): it opens and
// closes, keeps the session's variables and makes pipelines, which run their scripts in `pwsh` (see Pipeline).
namespace System.Management.Automation.Runspaces
{
    public class Runspace : IDisposable
    {
        private bool isOpen;

        internal Runspace()
        {
            SessionStateProxy = new SessionStateProxy();
        }

        public PSThreadOptions ThreadOptions { get; set; }

        public SessionStateProxy SessionStateProxy { get; private set; }

        public void Open()
        {
            isOpen = true;
        }

        public void Close()
        {
            isOpen = false;
        }

        public Pipeline CreatePipeline()
        {
            if (!isOpen)
            {
                throw new InvalidOperationException("The runspace is not open.");
            }

            return new Pipeline(this);
        }

        public void Dispose()
        {
            Close();
        }
    }
}
