// A small working replacement for the Innovator server. It listens on 127.0.0.1 at the port it is
// given and serves one database, InnovatorSolutions, from the AML items in data.xml beside it.
// A request posts one AML <Item> and names the database in the DATABASE header; the answer is a
// <Result> of items or a <Fault code='...'>text</Fault>.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

const string Database = "InnovatorSolutions";
XElement[] items = XElement.Load(Path.Combine(AppContext.BaseDirectory, "data.xml")).Elements("Item").ToArray();

HttpListener listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
Console.WriteLine($"Innovator stand-in on http://127.0.0.1:{args[0]}/ serving {Database}");
while (true)
{
    HttpListenerContext context = listener.GetContext();
    XElement answer;
    try
    {
        answer = Answer(context.Request.Headers["DATABASE"], XElement.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()));
    }
    catch (Exception ex)
    {
        answer = Fault("1", ex.Message);
    }
    byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
    context.Response.ContentType = "text/xml; charset=utf-8";
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}

XElement Answer(string db, XElement query)
{
    if (db != Database)
        return Fault("1", $"Login failed: the database '{db}' is not available on this server.");
    string action = (string)query.Attribute("action");
    if (action == "login")
        return new XElement("Result");
    if (action != "get")
        return Fault("1", $"The action '{action}' is not supported.");
    XElement[] found = Find(query).Select(Whole).ToArray();
    return found.Length == 0 ? Fault("0", $"No items of type '{(string)query.Attribute("type")}' found.") : new XElement("Result", found);
}

// The items of the query's type whose properties meet every condition in it.
XElement[] Find(XElement query) =>
    items.Where(item => (string)item.Attribute("type") == (string)query.Attribute("type")
                        && query.Elements().Where(c => c.Name != "Relationships").All(c => Meets(item, c))).ToArray();

bool Meets(XElement item, XElement condition)
{
    if (condition.Name == "or")
        return condition.Elements().Any(c => Meets(item, c));
    string value = (string)item.Element(condition.Name) ?? "";
    XElement subQuery = condition.Element("Item");
    if (subQuery != null)
        return Find(subQuery).Any(found => (string)found.Attribute("id") == value);
    if ((string)condition.Attribute("condition") == "like")
        return Regex.IsMatch(value, "^" + Regex.Escape(condition.Value).Replace("%", ".*") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    return value == condition.Value;
}

// A copy of the item whose properties that refer to another item carry its keyed_name and type.
XElement Whole(XElement item)
{
    XElement copy = new XElement(item);
    foreach (XElement property in copy.Elements())
    {
        XElement target = items.FirstOrDefault(i => (string)i.Attribute("id") == property.Value && property.Value != "");
        if (target != null)
        {
            property.SetAttributeValue("keyed_name", (string)target.Element("keyed_name"));
            property.SetAttributeValue("type", (string)target.Attribute("type"));
        }
    }
    return copy;
}

static XElement Fault(string code, string text) => new XElement("Fault", new XAttribute("code", code), text);
