// Stand-in for Brarovo.Framework.Common (with .Xml and .Data): the exception, logging, XML
// attribute helpers and the EntityManager, which reads the back office's data from one XML file.
namespace Brarovo.Framework.Common
{
    using System;
    using System.Runtime.Serialization;

    using log4net;

    [Serializable]
    public class BrarovoException : Exception
    {
        public BrarovoException(String message) : base(message)
        {
        }

        protected BrarovoException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    public class LogWrapper
    {
        public LogWrapper(Type type)
        {
            Log = LogManager.GetLogger(type);
        }

        public ILog Log { get; private set; }
    }

    public static class StringExtensions
    {
        public static Boolean IsNullOrEmpty(this String value)
        {
            return String.IsNullOrEmpty(value);
        }
    }
}

namespace Brarovo.Framework.Xml
{
    using System;
    using System.Globalization;
    using System.Xml;

    public static class XmlNodeExtensions
    {
        /// <summary>
        /// The attribute's text converted to the default's type, or the default when it is absent.
        /// </summary>
        public static T GetAttrValue<T>(this XmlNode node, String name, T defaultValue)
        {
            var attribute = node.Attributes[name];
            return attribute == null ? defaultValue : (T)Convert.ChangeType(attribute.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static void SetAttribute(this XmlNode node, String name, String value)
        {
            ((XmlElement)node).SetAttribute(name, value);
        }
    }
}

namespace Brarovo.Framework.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    using Brarovo.Data;

    /// <summary>
    /// Reads the node, departments, stores, cash sessions and documents from the data file that the
    /// host names.
    /// </summary>
    public class EntityManager
    {
        public static EntityManager INSTANCE;

        private readonly Dictionary<Type, IList> entities = new Dictionary<Type, IList>();

        public EntityManager(String dataFile)
        {
            var root = XDocument.Load(dataFile).Root;
            var departments = root.Elements("department").ToDictionary(e => (Guid)e.Attribute("id"), e => new DepartmentEntity { Id = (Guid)e.Attribute("id"), Name = (String)e.Attribute("name") });
            foreach (var e in root.Elements("department").Where(e => e.Attribute("parent") != null))
            {
                departments[(Guid)e.Attribute("id")].Parent = departments[(Guid)e.Attribute("parent")];
            }

            var stores = root.Elements("store").Select(e => new Store
            {
                Id = (Guid)e.Attribute("id"),
                Name = new LocalizedName { Local = (String)e.Attribute("name") },
                Code = (String)e.Attribute("code"),
                DepartmentEntity = departments[(Guid)e.Attribute("department")],
                Deleted = (Boolean?)e.Attribute("deleted") ?? false
            }).ToList();
            var node = root.Element("node");
            entities[typeof(ServerInstance)] = new List<ServerInstance>
            {
                new ServerInstance { CurrentNode = new ServerNode { Chain = (Boolean)node.Attribute("chain"), RmsDepartment = departments[(Guid)node.Attribute("department")] } }
            };
            entities[typeof(Store)] = stores;
            entities[typeof(CashSession)] = root.Elements("session").Select(e => new CashSession
            {
                Number = (Int32)e.Attribute("number"),
                SessionId = (Guid?)e.Attribute("id"),
                OpenDate = GetDate(e, "open"),
                CloseDate = GetDate(e, "close")
            }).ToList();
            entities[typeof(Document)] = root.Elements("document").Select(e => new Document
            {
                TypeId = (Int32)e.Attribute("type"),
                Number = (String)e.Attribute("number"),
                Date = GetDate(e, "date").Value,
                Store = stores.Single(s => s.Id == (Guid)e.Attribute("store")),
                Sum = Decimal.Parse((String)e.Attribute("sum"), CultureInfo.InvariantCulture)
            }).ToList();
        }

        public IEnumerable<T> GetAll<T>()
        {
            return entities[typeof(T)].Cast<T>();
        }

        public IEnumerable<T> GetAllNotDeleted<T>() where T : Entity
        {
            return GetAll<T>().Where(e => !e.Deleted);
        }

        /// <summary>
        /// An absent or empty attribute gives no date, as the close date of an open session.
        /// </summary>
        private static DateTime? GetDate(XElement element, String name)
        {
            var text = (String)element.Attribute(name);
            return String.IsNullOrEmpty(text) ? (DateTime?)null : DateTime.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
