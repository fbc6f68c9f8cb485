using System.Threading;

namespace FenmeBex.Activities.Common.HWE2013
{
    /// <summary>
    /// What the SharePoint proxy sends beside the action's JSON (headers hp-licensed and hp-userid), and the action
    /// running, for the current request.
    /// </summary>
    public static class ActionRequestContext
    {
        private static readonly AsyncLocal<bool> licensed = new AsyncLocal<bool>();
        private static readonly AsyncLocal<string> userId = new AsyncLocal<string>();
        private static readonly AsyncLocal<IDirectActionWF> action = new AsyncLocal<IDirectActionWF>();

        public static bool Licensed
        {
            get { return licensed.Value; }
            set { licensed.Value = value; }
        }

        public static string UserId
        {
            get { return userId.Value; }
            set { userId.Value = value; }
        }

        /// <summary>
        /// The action running now, for helpers that open SharePoint on its behalf.
        /// </summary>
        public static IDirectActionWF Action
        {
            get { return action.Value; }
            set { action.Value = value; }
        }
    }
}
