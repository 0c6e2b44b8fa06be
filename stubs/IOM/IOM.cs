// A small working replacement for the Innovator client library. It holds only the members that
// src/ calls. An Item holds AML: one <Item>, a <Result> of several, an <or> group or a <Fault>.
// Login() and apply() post AML to the server at the connection's url, naming the database in the
// DATABASE header; the server answers with a <Result> of items or a <Fault code='...'>text</Fault>.
using System.Net;
using System.Xml;

namespace Aras.IOM
{
    public static class IomFactory
    {
        public static HttpServerConnection CreateWinAuthHttpServerConnection(string url, string db)
        {
            return new HttpServerConnection(url, db);
        }

        public static Innovator CreateInnovator(HttpServerConnection connection)
        {
            return new Innovator(connection);
        }
    }

    public class HttpServerConnection
    {
        private readonly string _url;
        private readonly string _db;

        public HttpServerConnection(string url, string db)
        {
            _url = url;
            _db = db;
        }

        public Item Login()
        {
            return Send("<Item action='login'/>");
        }

        internal Item Send(string aml)
        {
            using (WebClient client = new WebClient())
            {
                client.UseDefaultCredentials = true;
                client.Encoding = System.Text.Encoding.UTF8;
                client.Headers["DATABASE"] = _db;
                client.Headers[HttpRequestHeader.ContentType] = "text/xml";
                Item result = new Item(this);
                result.loadAML(client.UploadString(_url, aml));
                return result;
            }
        }
    }

    public class Innovator
    {
        private readonly HttpServerConnection _connection;

        public Innovator(HttpServerConnection connection)
        {
            _connection = connection;
        }

        public Item newItem()
        {
            Item item = new Item(_connection);
            item.loadAML("<Item/>");
            return item;
        }
    }

    public class Item
    {
        private readonly HttpServerConnection _connection;
        private XmlElement _node;

        internal Item(HttpServerConnection connection)
        {
            _connection = connection;
        }

        private Item(HttpServerConnection connection, XmlElement node)
        {
            _connection = connection;
            _node = node;
        }

        public void loadAML(string aml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(aml);
            _node = doc.DocumentElement;
            // A result of one item is that item.
            if (_node.Name == "Result" && _node.SelectNodes("Item").Count == 1)
                _node = (XmlElement)_node.SelectSingleNode("Item");
        }

        public Item apply()
        {
            return _connection.Send(_node.OuterXml);
        }

        public string getAttribute(string name)
        {
            return _node.HasAttribute(name) ? _node.GetAttribute(name) : null;
        }

        public void removeAttribute(string name)
        {
            _node.RemoveAttribute(name);
        }

        public string getProperty(string name)
        {
            XmlElement property = _node[name];
            return property == null ? null : property.InnerText;
        }

        public string getPropertyAttribute(string name, string attribute)
        {
            XmlElement property = _node[name];
            return property == null || !property.HasAttribute(attribute) ? null : property.GetAttribute(attribute);
        }

        public void setProperty(string name, string value)
        {
            // Setting the text keeps the attributes, such as a condition set before.
            _property(name).InnerText = value;
        }

        public void setPropertyCondition(string name, string condition)
        {
            _property(name).SetAttribute("condition", condition);
        }

        public void setPropertyItem(string name, Item item)
        {
            XmlElement property = _property(name);
            property.RemoveAll();
            property.AppendChild(_node.OwnerDocument.ImportNode(item._node, true));
        }

        public Item newOR()
        {
            return new Item(_connection, (XmlElement)_node.AppendChild(_node.OwnerDocument.CreateElement("or")));
        }

        public Item getRelationships(string type)
        {
            XmlElement result = _node.OwnerDocument.CreateElement("Result");
            foreach (XmlElement relationship in _node.SelectNodes("Relationships/Item"))
                if (relationship.GetAttribute("type") == type)
                    result.AppendChild(relationship.CloneNode(true));
            return new Item(_connection, result);
        }

        public int getItemCount()
        {
            return _node.Name == "Item" ? 1 : _node.SelectNodes("Item").Count;
        }

        public Item getItemByIndex(int index)
        {
            if (_node.Name == "Item")
                return this;
            return new Item(_connection, (XmlElement)_node.SelectNodes("Item")[index]);
        }

        public bool isError()
        {
            return _node.Name == "Fault";
        }

        public string getErrorCode()
        {
            return isError() ? _node.GetAttribute("code") : null;
        }

        public string getErrorString()
        {
            return isError() ? _node.InnerText : null;
        }

        public string getID()
        {
            return getAttribute("id");
        }

        public string getType()
        {
            return getAttribute("type");
        }

        private XmlElement _property(string name)
        {
            XmlElement property = _node[name];
            if (property == null)
                property = (XmlElement)_node.AppendChild(_node.OwnerDocument.CreateElement(name));
            return property;
        }
    }
}
