/*
 * Controls how a SharePoint web appears in its parent's navigation. The input integers are cast to
 * YesNoKind values. ActionBody opens the web at Url into the SP field, finds the parent through
 * GetParentWebRelativeUrl and, if it finds one, opens the parent into Parent. It then sets top
 * link bar inheritance on the child and adds or removes nodes that point at the child in the
 * parent's top link bar and quick launch. IsNodeExist and DeleteNodes read both fields and walk
 * node trees recursively, so ActionBody must set SP and Parent before it calls them. When no
 * parent URL is returned, nothing is changed at all.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// Each Int32 option holds a YesNoKind value: 0 = DontChange, 1 = Yes, 2 = No.
    /// </summary>
    public class SetSharePointWebNavOptionsInput : WFActionInput
    {
        public string Url { get; set; }
        public Int32 DisplayOnTopLinkBar { get; set; }
        public Int32 DisplayOnQuickLaunch { get; set; }
        public Int32 InheritTopLinkBar { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class SetSharePointWebNavOptionsOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{42FDFD7D-9E8C-42EA-B3AC-ACD3B670A2F5}")]
    public class SetSharePointWebNavOptions : DirectActionWF<SetSharePointWebNavOptionsInput, SetSharePointWebNavOptionsOutput>, ISPWF
    {
        /// <summary>
        /// The order of these members matters, because the constructor casts the raw input integers
        /// to this enum.
        /// </summary>
        public enum YesNoKind
        {
            DontChange,
            Yes,
            No
        }

        public string Url { get; protected set; }
        public YesNoKind DisplayOnTopLinkBar { get; protected set; }
        public YesNoKind DisplayOnQuickLaunch { get; protected set; }
        public YesNoKind InheritTopLinkBar { get; protected set; }


        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }
        #region Constructor for WF Activity Framework
        public SetSharePointWebNavOptions(SetSharePointWebNavOptionsInput input)
            : base(input)
        {
            #region Initialize input parameters
            this.Url = input.Url;
            // The cast does not check the range. A value such as 3 is neither Yes nor No, so it
            // leaves the display options alone, but because it is not DontChange it still sets
            // inheritance to false.
            this.DisplayOnTopLinkBar = (YesNoKind)input.DisplayOnTopLinkBar;
            this.DisplayOnQuickLaunch = (YesNoKind)input.DisplayOnQuickLaunch;
            this.InheritTopLinkBar = (YesNoKind)input.InheritTopLinkBar;
            this.TokenOrLoginPass = input.TokenOrLoginPass;
            #endregion
        }
        #endregion


        #region Input arguments validation

        protected void ValidateArguments()
        {
            #region Required arguments validation

            if (string.IsNullOrWhiteSpace(Url))
            {
                throw new ParameterEmptyException("Url");
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// The context of the web being configured, assigned by the using statement in ActionBody
        /// and read by the helper methods for the child's URLs.
        /// </summary>
        private SharePoint SP;

        /// <summary>
        /// The context of the parent web. All navigation reads and writes go through it, including
        /// the per-level loads in IsNodeExist and DeleteNodes.
        /// </summary>
        private SharePoint Parent;

        protected override async Task<SetSharePointWebNavOptionsOutput> ActionBody()
        {
            ValidateArguments();
            using (SP = await CreateSPContext(Url))
            {
                // This runs a synchronous query and returns null when loading the parent throws;
                // in that case every option is skipped.
                string parentUrl = GetParentWebRelativeUrl();
                if (parentUrl != null)
                {
                    using (Parent = await CreateSPContext(parentUrl))
                    {
                        // There are no braces, so this condition guards only the query that
                        // follows.
                        if (InheritTopLinkBar != YesNoKind.DontChange)
                        await SP.NewQuery().ExecuteQueryAsync(() =>
                        {
                            // Yes sets UseShared to true (inherit the parent's top link bar) and
                            // No sets it to false.
                            SP.web.Navigation.UseShared = (InheritTopLinkBar == YesNoKind.Yes);
                            SP.web.Update();
                        });

                        // The top link bar must be loaded before IsNodeExist enumerates it.
                        await Parent.NewQuery().ExecuteQueryAsync(() => Parent.cnt.Load(this.Parent.web.Navigation.TopNavigationBar));

                        // Yes adds a node only when no node anywhere in the tree already points at
                        // the child, so running the action again does not add duplicates. No
                        // removes every matching node.
                        if (DisplayOnTopLinkBar == YesNoKind.Yes && !IsNodeExist(Parent.web.Navigation.TopNavigationBar))
                        {
                            // The node takes the child's title and absolute URL, and AsLastNode =
                            // false keeps it from being appended as the last node.
                            var node = new NavigationNodeCreationInformation
                            {
                                Title = SP.web.Title,
                                Url = SP.web.Url,
                                AsLastNode = false
                            };

                            await Parent.NewQuery().ExecuteQueryAsync(() =>
                            {
                                // The parent stops using shared navigation before the node is
                                // added to its top link bar.
                                Parent.web.Navigation.UseShared = false;

                                Parent.web.Navigation.TopNavigationBar.Add(node);

                                Parent.web.Update();
                            });
                        }
                        else if (DisplayOnTopLinkBar == YesNoKind.No)
                        {
                            await Parent.NewQuery().ExecuteQueryAsync(() =>
                            {
                                this.Parent.web.Navigation.UseShared = false;
                                // DeleteNodes runs its own queries while it recurses through the
                                // tree; Update() then commits the parent.
                                DeleteNodes(this.Parent.web.Navigation.TopNavigationBar);
                                this.Parent.web.Update();
                            });
                        }

                        // The quick launch is loaded in its own query for the same reason as the
                        // top link bar.
                        await Parent.NewQuery().ExecuteQueryAsync(() => Parent.cnt.Load(this.Parent.web.Navigation.QuickLaunch));

                        // This works the same way as the top link bar branch, except that
                        // UseShared on the parent is never changed here.
                        if (DisplayOnQuickLaunch == YesNoKind.Yes && !IsNodeExist(Parent.web.Navigation.QuickLaunch))
                        {
                            var node = new NavigationNodeCreationInformation
                            {
                                Title = SP.web.Title,
                                Url = SP.web.Url,
                                IsExternal = false,
                                AsLastNode = false
                            };

                            await Parent.NewQuery().ExecuteQueryAsync(() =>
                            {
                                Parent.web.Navigation.QuickLaunch.Add(node);
                                Parent.web.Update();
                            });
                        }
                        else if (DisplayOnQuickLaunch == YesNoKind.No)
                        {
                            await Parent.NewQuery().ExecuteQueryAsync(() =>
                            {
                                DeleteNodes(this.Parent.web.Navigation.QuickLaunch);
                                this.Parent.web.Update();
                            });
                        }
                    }

                }
            }
            return new SetSharePointWebNavOptionsOutput();
        }


        /// <summary>
        /// Runs a synchronous query on SP and swallows any exception, turning the failure into a
        /// null return.
        /// </summary>
        public string GetParentWebRelativeUrl()
        {

            try
            {
                var parent = SP.web.ParentWeb;
                SP.NewQuery().ExecuteQuery(() => { SP.cnt.Load(parent); });
                return parent.ServerRelativeUrl;
            }

            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Searches depth-first. It first checks the whole level for a node whose Url equals the
        /// child web's server-relative or absolute URL. Only if none matches does it load each
        /// node's Children (one query per node) and recurse. The collection passed in must already
        /// be loaded.
        /// </summary>
        public bool IsNodeExist(NavigationNodeCollection coll)
        {

            foreach (NavigationNode node in coll)
            {
                if (node.Url == SP.web.ServerRelativeUrl || node.Url == SP.web.Url)
                {
                    return true;
                }
            }

            foreach (NavigationNode node in coll)
            {


                Parent.NewQuery().ExecuteQuery(() => { Parent.cnt.Load(node.Children); });

                if (IsNodeExist(node.Children))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// At each level, matching nodes are deleted in one query. Then each node in coll has its
        /// Children loaded and is recursed into, so matches at every depth are removed.
        /// </summary>
        public void DeleteNodes(NavigationNodeCollection coll)
        {
            Parent.NewQuery().ExecuteQuery(() =>
            {
                for (int i = 0; i < coll.Count; i++)
                {
                    // A node matches by the same rule as in IsNodeExist: equal to either the
                    // child's ServerRelativeUrl or its Url.
                    if (coll[i].Url == SP.web.ServerRelativeUrl || coll[i].Url == SP.web.Url)
                    {
                        coll[i].DeleteObject();
                    }
                }
            });

            foreach (NavigationNode node in coll)
            {
                Parent.NewQuery().ExecuteQuery(() => Parent.cnt.Load(node.Children));
                DeleteNodes(node.Children);
            }
        }
    }
}
