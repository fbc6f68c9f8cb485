// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): what the managed metadata service
// keeps of a term store, group, term set or term: languages, labels, descriptions and settings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client.Farm
{
    internal partial class TermNode
    {
        public const int DefaultLanguage = 1033;

        public int WorkingLanguage { get; set; } = DefaultLanguage;
        public string Description { get; set; }
        public string Contact { get; set; }
        public bool IsOpenForTermCreation { get; set; }
        public bool IsAvailableForTagging { get; set; } = true;

        /// <summary>
        /// The labels of a term by language, its default label first.
        /// </summary>
        public Dictionary<int, List<string>> Labels { get; } = new Dictionary<int, List<string>>();

        public TermNode StoreNode
        {
            get { return Parent == null ? this : Parent.StoreNode; }
        }

        /// <summary>
        /// A new group, term set or term under this one, named in a language of the store.
        /// </summary>
        public TermNode Add(string name, Guid id, int language)
        {
            StoreNode.EnsureLanguage(language);
            if (Children.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw ServerErrors.Argument(string.Format("There is already an item with the name '{0}' at this level.", name));
            var child = new TermNode(name, id == Guid.Empty ? Guid.NewGuid() : id, this);
            child.Labels[language] = new List<string> { name };
            Children.Add(child);
            return child;
        }

        /// <summary>
        /// The item named so here: by its name, or a label in the store's working language.
        /// </summary>
        public TermNode FindChild(string name)
        {
            var language = StoreNode.WorkingLanguage;
            return Children.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)
                || (c.Labels.ContainsKey(language) && c.Labels[language].Contains(name, StringComparer.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Adds a label; a default label is the term's name in the store's default language.
        /// </summary>
        public void AddLabel(string label, int language, bool isDefault)
        {
            StoreNode.EnsureLanguage(language);
            List<string> labels;
            if (!Labels.TryGetValue(language, out labels)) Labels[language] = labels = new List<string>();
            labels.RemoveAll(l => string.Equals(l, label, StringComparison.OrdinalIgnoreCase));
            labels.Insert(isDefault ? 0 : labels.Count, label);
            if (isDefault && language == DefaultLanguage) Name = label;
        }

        public void EnsureLanguage(int language)
        {
            if (!Languages.Contains(language))
                throw ServerErrors.Argument(string.Format("The language {0} is not a working language of the term store.", language));
        }

        /// <summary>
        /// Finds, when asked, the child of a parent with this id, or (no id) this name; a missing one is an error.
        /// </summary>
        public static Func<object> Child(Func<TermNode> parent, Guid? id, string name, Func<string, ServerException> notFound)
        {
            return () =>
            {
                var child = id.HasValue ? parent().Children.FirstOrDefault(c => c.Id == id.Value) : parent().FindChild(name);
                if (child == null) throw notFound(id.HasValue ? id.ToString() : name);
                return child;
            };
        }
    }
}
