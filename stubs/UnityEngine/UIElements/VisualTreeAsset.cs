// A plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): VisualTreeAsset, a UXML view
// read from a file. Element names map to the stand-in types (namespace UnityEngine.UIElements) or
// to any VisualElement type by its full name; attributes set the member of the same name
// (low-value sets lowValue).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : Object
    {
        private XElement _uxml;

        public static VisualTreeAsset Load(string path)
        {
            VisualTreeAsset asset = new VisualTreeAsset();
            asset._uxml = XElement.Load(path);
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        /// <summary>
        /// A fresh copy of the view's elements in a new TemplateContainer.
        /// </summary>
        public TemplateContainer Instantiate()
        {
            TemplateContainer container = new TemplateContainer();
            foreach (XElement child in _uxml.Elements())
            {
                container.Add(Build(child));
            }
            return container;
        }

        private static VisualElement Build(XElement xml)
        {
            VisualElement element = (VisualElement)Activator.CreateInstance(FindType(xml.Name));
            // value goes last so that a slider's range is set before it.
            foreach (XAttribute attribute in xml.Attributes().Where(a => !a.IsNamespaceDeclaration)
                .OrderBy(a => a.Name.LocalName == "value"))
            {
                SetMember(element, attribute);
            }
            foreach (XElement child in xml.Elements())
            {
                element.Add(Build(child));
            }
            return element;
        }

        private static Type FindType(XName xmlName)
        {
            string fullName = xmlName.NamespaceName == "" ? xmlName.LocalName : xmlName.NamespaceName + "." + xmlName.LocalName;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null && typeof(VisualElement).IsAssignableFrom(type))
                {
                    return type;
                }
            }
            throw new ArgumentException("Unknown UXML element: " + fullName);
        }

        private static void SetMember(VisualElement element, XAttribute attribute)
        {
            string[] words = attribute.Name.LocalName.Split('-');
            string memberName = words[0] + string.Concat(words.Skip(1).Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
            PropertyInfo property = element.GetType().GetProperty(memberName);
            FieldInfo field = element.GetType().GetField(memberName);
            Type type = property != null ? property.PropertyType : field?.FieldType;
            if (type == null)
            {
                throw new ArgumentException("Unknown UXML attribute: " + attribute.Name.LocalName);
            }
            object value = type.IsEnum ? Enum.Parse(type, attribute.Value, true)
                : Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture);
            if (property != null)
            {
                property.SetValue(element, value);
            }
            else
            {
                field.SetValue(element, value);
            }
        }
    }
}
