// Stand-in for the XNA Framework 3.1 content pipeline (Windows / Xbox 360 only), written for this project from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Reads XNA's XML content form (&lt;XnaContent&gt;&lt;Asset Type="…"&gt;) by reflection: each element sets the
    /// member of its name; lists hold &lt;Item&gt; elements, dictionaries &lt;Item&gt;&lt;Key/&gt;&lt;Value/&gt;;
    /// vectors, quaternions and matrices are numbers separated by spaces; TimeSpan is an XML duration.
    /// </summary>
    internal static class XmlContentReader
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// XNA compiles XML assets into binary files at build time and loads those at run time;
        /// this stub parses the XML file itself.
        /// </summary>
        internal static object Read(string path)
        {
            return ReadValue(XDocument.Load(path).Root.Element("Asset"), typeof(object), null);
        }

        private static object ReadValue(XElement element, Type type, object existing)
        {
            XAttribute typeName = element.Attribute("Type");
            if (typeName != null)
            {
                type = FindType(typeName.Value);
            }
            else if (type == typeof(object))
            {
                return null;
            }
            string text = element.Value.Trim();
            if (type == typeof(string))
            {
                return element.Value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(TimeSpan))
            {
                return XmlConvert.ToTimeSpan(text);
            }
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion) || type == typeof(Matrix))
            {
                return ReadNumbers(text, type);
            }
            // XNA builds a Model in the content pipeline from a mesh file and cannot read one from
            // XML; in this stub, a Model is read from XML elements.
            if (type == typeof(Model))
            {
                return ReadModel(element);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary dictionary = (IDictionary)(existing ?? Activator.CreateInstance(type));
                Type[] arguments = type.GetGenericArguments();
                foreach (XElement item in element.Elements("Item"))
                {
                    dictionary.Add(ReadValue(item.Element("Key"), arguments[0], null), ReadValue(item.Element("Value"), arguments[1], null));
                }
                return dictionary;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)(existing ?? Activator.CreateInstance(type));
                foreach (XElement item in element.Elements("Item"))
                {
                    list.Add(ReadValue(item, type.GetGenericArguments()[0], null));
                }
                return list;
            }
            return ReadObject(element, type, existing);
        }

        private static object ReadObject(XElement element, Type type, object existing)
        {
            object instance = existing ?? Activator.CreateInstance(type, true);
            foreach (XElement child in element.Elements())
            {
                MemberInfo member = FindMember(type, child.Name.LocalName);
                if (member == null)
                {
                    throw new ContentLoadException(type.FullName + " has no member " + child.Name.LocalName);
                }
                FieldInfo field = member as FieldInfo;
                if (field != null)
                {
                    field.SetValue(instance, ReadValue(child, field.FieldType, null));
                    continue;
                }
                PropertyInfo property = (PropertyInfo)member;
                if (property.CanWrite)
                {
                    property.SetValue(instance, ReadValue(child, property.PropertyType, null));
                }
                else
                {
                    ReadValue(child, property.PropertyType, property.GetValue(instance));
                }
            }
            return instance;
        }

        #region Lookups
        /// <summary>
        /// Public fields and read/write properties, or any member marked [ContentSerializer].
        /// </summary>
        private static MemberInfo FindMember(Type type, string elementName)
        {
            for (Type declaring = type; declaring != null; declaring = declaring.BaseType)
            {
                foreach (MemberInfo member in declaring.GetFields(Members).Cast<MemberInfo>().Concat(declaring.GetProperties(Members)))
                {
                    if (member.Name == elementName && (member.IsDefined(typeof(ContentSerializerAttribute)) || IsPublicMember(member)))
                    {
                        return member;
                    }
                }
            }
            return null;
        }

        private static bool IsPublicMember(MemberInfo member)
        {
            FieldInfo field = member as FieldInfo;
            if (field != null)
            {
                return field.IsPublic && !field.IsInitOnly;
            }
            PropertyInfo property = (PropertyInfo)member;
            return property.GetGetMethod() != null && property.GetSetMethod() != null && property.GetIndexParameters().Length == 0;
        }

        private static Type FindType(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                {
                    return type;
                }
            }
            throw new ContentLoadException("type " + fullName + " not found");
        }
        #endregion

        #region Values
        private static float[] Floats(string text)
        {
            return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                       .Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray();
        }

        private static object ReadNumbers(string text, Type type)
        {
            float[] v = Floats(text);
            if (type == typeof(Vector2))
            {
                return new Vector2(v[0], v[1]);
            }
            if (type == typeof(Vector3))
            {
                return new Vector3(v[0], v[1], v[2]);
            }
            if (type == typeof(Vector4))
            {
                return new Vector4(v[0], v[1], v[2], v[3]);
            }
            if (type == typeof(Quaternion))
            {
                return new Quaternion(v[0], v[1], v[2], v[3]);
            }
            return new System.Numerics.Matrix4x4(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7],
                                                 v[8], v[9], v[10], v[11], v[12], v[13], v[14], v[15]).ToXna();
        }

        /// <summary>
        /// The stand-in model form: Bones (Name, Parent, Transform), Meshes (Name, ParentBone, Positions, Indices), Tag.
        /// </summary>
        private static Model ReadModel(XElement element)
        {
            List<ModelBone> bones = new List<ModelBone>();
            List<int> parents = new List<int>();
            foreach (XElement item in element.Elements("Bones").Elements("Item"))
            {
                XElement transform = item.Element("Transform");
                bones.Add(new ModelBone((string)item.Element("Name"), bones.Count,
                                        transform == null ? Matrix.Identity : (Matrix)ReadNumbers(transform.Value, typeof(Matrix))));
                parents.Add((int?)item.Element("Parent") ?? -1);
            }
            if (bones.Count == 0)
            {
                bones.Add(new ModelBone("Root", 0, Matrix.Identity));
                parents.Add(-1);
            }
            for (int i = 0; i < bones.Count; i++)
            {
                bones[i].Parent = parents[i] < 0 ? null : bones[parents[i]];
            }

            List<ModelMesh> meshes = new List<ModelMesh>();
            foreach (XElement item in element.Elements("Meshes").Elements("Item"))
            {
                int[] indices = ((string)item.Element("Indices") ?? string.Empty)
                    .Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                    .Select(word => int.Parse(word, CultureInfo.InvariantCulture)).ToArray();
                meshes.Add(new ModelMesh((string)item.Element("Name"), bones[(int?)item.Element("ParentBone") ?? 0],
                                         Floats((string)item.Element("Positions") ?? string.Empty), indices));
            }

            XElement tag = element.Element("Tag");
            return new Model(bones, meshes, tag == null ? null : ReadValue(tag, typeof(object), null));
        }
        #endregion
    }
}
