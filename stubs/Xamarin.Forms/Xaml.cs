// Stand-in for Xamarin.Forms' XAML loader. Attributes and property elements that the stand-in has no member for
// are layout only, and skipped.
using System;
using System.Collections;
using System.Linq;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Compile }

    public class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The option is dropped; Xamarin.Forms' attribute keeps it.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions options) { }
    }

    public static class Extensions
    {
        static readonly XNamespace x = "http://schemas.microsoft.com/winfx/2009/xaml";

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            using (var stream = callingType.Assembly.GetManifestResourceStream(callingType.Name + ".xaml"))
                Fill(view, XElement.Load(stream), view);
            return view;
        }

        static void Fill(object target, XElement xml, object page)
        {
            foreach (var attribute in xml.Attributes())
            {
                var property = target.GetType().GetProperty(attribute.Name.LocalName);
                var handler = target.GetType().GetEvent(attribute.Name.LocalName);
                string value = attribute.Value;
                if (attribute.Name == x + "Name") ((Element)target).Name = value;
                else if (attribute.Name.Namespace != XNamespace.None) continue;
                else if (handler != null) handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, page, value));
                else if (property == null || !property.CanWrite) continue;
                else if (value.StartsWith("{Binding ")) ((Element)target).Bindings.Add((property, value.Substring(9).TrimEnd('}').Trim()));
                else property.SetValue(target, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, value) : Convert.ChangeType(value, property.PropertyType));
            }
            foreach (var child in xml.Elements())
            {
                var name = child.Name.LocalName.Split('.');
                if (name.Length == 1)
                {
                    var made = Create(child, page);
                    if (target.GetType().GetProperty("Children")?.GetValue(target) is IList children) children.Add(made);
                    else target.GetType().GetProperty("Content").SetValue(target, made);
                    continue;
                }
                var property = target.GetType().GetProperty(name[1]);
                foreach (var item in property == null ? Enumerable.Empty<XElement>() : child.Elements())
                {
                    if (property.GetValue(target) is IList list) list.Add(Create(item, page));
                    else property.SetValue(target, Create(item, page));
                }
            }
        }

        static object Create(XElement xml, object page)
        {
            if (xml.Name.LocalName == "DataTemplate") return new DataTemplate(() => Create(xml.Elements().First(), page));
            string ns = xml.Name.NamespaceName;
            var type = ns.StartsWith("clr-namespace:")
                ? Type.GetType(ns.Substring(14).Replace(";assembly=", "." + xml.Name.LocalName + ", "))
                : typeof(Element).Assembly.GetType("Xamarin.Forms." + xml.Name.LocalName);
            var made = Activator.CreateInstance(type);
            Fill(made, xml, page);
            return made;
        }
    }
}
