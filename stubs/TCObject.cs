// Stand-in for the host API's workspace and base object types. The workspace is one XML file;
// every element is an object and every attribute one of its properties (shared/host-stand-in.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Tricentis.TCAPIObjects.Objects
{
    public enum CheckOutState
    {
        CheckedIn,
        CheckedOut
    }

    public enum MsgBoxResult_YesNo
    {
        Yes,
        No
    }

    public class TCWorkspace
    {
        private readonly string path;
        private readonly XDocument document;
        private readonly Dictionary<XElement, TCObject> objects = new Dictionary<XElement, TCObject>();

        internal TCWorkspace(string path, string login)
        {
            this.path = path;
            Login = login;
            document = XDocument.Load(path);
            foreach (XElement element in document.Root.Descendants().Where(e => e.Attribute("UniqueId") == null))
            {
                element.SetAttributeValue("UniqueId", Guid.NewGuid().ToString());
            }
        }

        internal string Login { get; }

        public bool IsSingleUser => !"False".Equals((string)document.Root.Attribute("SingleUser"), StringComparison.OrdinalIgnoreCase);

        public TCProject GetProject()
        {
            return (TCProject)Wrap(document.Root.Element("Project"));
        }

        public void Save()
        {
            document.Save(path);
        }

        /// <summary>Checks in all that the login holds and writes the shared repository (the file).</summary>
        public void CheckInAll(string comment)
        {
            foreach (XElement element in document.Root.Descendants().Where(e => (string)e.Attribute("CheckedOutBy") == Login).ToList())
            {
                element.SetAttributeValue("CheckedOutBy", null);
            }
            Save();
        }

        internal IEnumerable<XElement> Elements(string name) => document.Root.Descendants(name);

        internal XElement Create(XElement parent, string name, params (string Name, object Value)[] properties)
        {
            var element = new XElement(name, new XAttribute("UniqueId", Guid.NewGuid().ToString()));
            foreach (var property in properties)
            {
                element.SetAttributeValue(property.Name, property.Value);
            }
            // What a session creates in a multi-user workspace is checked out to the login.
            if (!IsSingleUser && (name == "TCFolder" || name == "ExecutionList" || name == "ExecutionLog"))
            {
                element.SetAttributeValue("CheckedOutBy", Login);
            }
            parent.Add(element);
            return element;
        }

        internal TCObject Wrap(XElement element)
        {
            if (element == null || element == document.Root)
            {
                return null;
            }
            if (!objects.TryGetValue(element, out TCObject tcObject))
            {
                tcObject = element.Name.LocalName switch
                {
                    "Project" => new TCProject(),
                    "TCFolder" => new TCFolder(),
                    "ExecutionList" => new ExecutionList(),
                    "ExecutionEntryFolder" => new ExecutionEntryFolder(),
                    "ExecutionEntry" => new ExecutionEntry(),
                    "TestCase" => new TestCase(),
                    "TestStepValue" => new XTestStepValue(),
                    "ExecutionLog" => new ExecutionLog(),
                    "ExecutionTestCaseLog" => new ExecutionTestCaseLog(),
                    "ExecutionXTestStepLog" => new ExecutionXTestStepLog(),
                    "ExecutionXTestStepValueLog" => new ExecutionXTestStepValueLog(),
                    _ => new TCObject()
                };
                tcObject.Element = element;
                tcObject.Workspace = this;
                objects.Add(element, tcObject);
            }
            return tcObject;
        }
    }

    public class TCObject
    {
        internal XElement Element { get; set; }

        internal TCWorkspace Workspace { get; set; }

        public string UniqueId => Get("UniqueId");

        public string Name
        {
            get => Get("Name");
            set => Element.SetAttributeValue("Name", value);
        }

        public string DisplayedName => Name;

        public string Description => Get("Description");

        public string NodePath => string.Join("/", Element.AncestorsAndSelf().Reverse().Skip(1).Select(e => (string)e.Attribute("Name")));

        public TCObject OwningObject => Workspace.Wrap(Element.Parent);

        public bool HasAttribute(string name) => Element.Attribute(name) != null;

        public string GetAttributeValue(string name) => Get(name);

        internal string Get(string name) => (string)Element.Attribute(name);

        internal bool GetBool(string name) => "True".Equals(Get(name), StringComparison.OrdinalIgnoreCase);

        internal IEnumerable<T> Children<T>(string name) where T : TCObject => Element.Elements(name).Select(e => (T)Workspace.Wrap(e));

        /// <summary>
        /// "=>SUBPARTS:Type[c AND ...]" gives every object of that type below this one that meets all
        /// conditions, "->SELF[c AND ...]" this object where it meets them. A condition is
        /// P=i="v" (equal ignoring case), P=?"v" (contains) or P=="v" (equal).
        /// </summary>
        public List<TCObject> Search(string query)
        {
            Match match = Regex.Match(query, @"^(?:=>SUBPARTS:(\w+)|->SELF)\[(.*)\]$");
            if (!match.Success)
            {
                throw new ArgumentException("Unsupported query: " + query);
            }
            IEnumerable<XElement> candidates = match.Groups[1].Success ? Element.Descendants(match.Groups[1].Value) : new[] { Element };
            var conditions = Regex.Matches(match.Groups[2].Value, @"(\w+)\s*(=i=|=\?|==)\s*""([^""]*)""");
            return candidates.Where(candidate => conditions.All(condition => Meets(candidate, condition))).Select(Workspace.Wrap).ToList();
        }

        private static bool Meets(XElement element, Match condition)
        {
            string property = condition.Groups[1].Value;
            string expected = condition.Groups[3].Value;
            string actual = (string)element.Attribute(property) ?? (property == "IsViewingAllowed" ? "True" : null);
            if (actual == null)
            {
                return false;
            }
            return condition.Groups[2].Value switch
            {
                "=i=" => actual.Equals(expected, StringComparison.OrdinalIgnoreCase),
                "=?" => actual.Contains(expected),
                _ => actual == expected
            };
        }

        public virtual bool IsTaskApplicable(string taskName) => false;
    }

    /// <summary>An object with its own checkout state in a multi-user workspace.</summary>
    public class OwnedItem : TCObject
    {
        private string Holder => Get("CheckedOutBy");

        public CheckOutState CheckOutState => Holder == null ? CheckOutState.CheckedIn : CheckOutState.CheckedOut;

        public bool IsCheckedOutByMe => Holder == Workspace.Login;

        public bool ChangesAllowed => Workspace.IsSingleUser || IsCheckedOutByMe;

        public bool IncludeForSynchronization => IsIncluded(Element);

        private static bool IsIncluded(XElement element) => !"False".Equals((string)element.Attribute("IncludeForSynchronization"), StringComparison.OrdinalIgnoreCase);

        /// <summary>What lies below this object, and the test cases that its entries name.</summary>
        private IEnumerable<XElement> NecessaryItems()
        {
            var testCaseNames = Element.Descendants("ExecutionEntry").Select(e => (string)e.Attribute("TestCase")).ToList();
            return Element.Descendants().Concat(Workspace.Elements("TestCase").Where(e => testCaseNames.Contains((string)e.Attribute("Name"))));
        }

        public override bool IsTaskApplicable(string taskName)
        {
            if (Workspace.IsSingleUser)
            {
                return false;
            }
            return taskName switch
            {
                "Checkout" => IncludeForSynchronization && Holder == null,
                "IncludeItemForSynchronization" => !IncludeForSynchronization,
                "IncludeAllNecessaryItems" => NecessaryItems().Any(e => !IsIncluded(e)),
                _ => false
            };
        }

        public void Checkout()
        {
            Element.SetAttributeValue("CheckedOutBy", Workspace.Login);
        }

        public void IncludeItemForSynchronization()
        {
            Element.SetAttributeValue("IncludeForSynchronization", null);
        }

        public void IncludeAllNecessaryItems()
        {
            foreach (XElement element in NecessaryItems().ToList())
            {
                element.SetAttributeValue("IncludeForSynchronization", null);
            }
        }
    }

    public class TCProject : TCObject
    {
    }

    public class TCFolder : OwnedItem
    {
        public TCFolder CreateFolder()
        {
            return (TCFolder)Workspace.Wrap(Workspace.Create(Element, "TCFolder"));
        }

        public ExecutionList CreateTestMandate()
        {
            return (ExecutionList)Workspace.Wrap(Workspace.Create(Element, "ExecutionList", ("IsMandate", "True")));
        }
    }

    public class TestCase : OwnedItem
    {
    }

    public class XTestStepValue : TCObject
    {
        public string ActionMode => Get("ActionMode") ?? "";
    }
}
