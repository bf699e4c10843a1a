/*
 * Writes an object to XML and reads it back by reflection, driven by attributes on its properties.
 * The root element is named after the object's type; properties marked XmlParent become nested
 * elements handled the same way, XmlAttribute properties become attributes and XmlElement
 * properties become child elements holding an invariant string or an items/item list for a
 * one-dimensional array. Unmarked properties are skipped both ways. Reading finds the root type by
 * its simple name among the loaded assemblies and converts values with TypeConverters. The
 * descriptor classes separately expose an object's properties to a property grid under their
 * ShortName.
 */
using System;
using System.Reflection;
using System.Xml;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Orthogonal.TagCommon {

	/// <summary>
	/// Use to mark the class that will be the parent/owner node, nearly always what you
	/// pass into XmlCustomSerializer.Serialize. This gets you a XML node for this class,
	/// optional.
	/// </summary>
	public sealed class XmlParentAttribute : Attribute {
		public XmlParentAttribute() {}
		}
	
	[AttributeUsage(AttributeTargets.Property)]
	public class ShortNameAttribute : Attribute {
		string shortName;
		public ShortNameAttribute(string shortName) {
			this.shortName = shortName;
			}
		public string ShortName { get { return shortName; } }
		}
	
	public static class XmlCustomSerializer {
		/// <summary>
		/// Converters cached by runtime type, created on the first conversion and shared by all
		/// later Serialize calls.
		/// </summary>
		static Dictionary<Type,TypeConverter> convs;
		
		/// <summary>
		/// A null object writes nothing, not even an empty root element.
		/// </summary>
		public static void Serialize(object obj, XmlWriter writer) {
			if (obj == null)
				return;
			ProcessParent(obj.GetType().Name, obj, writer);
			}

		/// <summary>
		/// Reads back what Serialize wrote: the root element names the type, found among the
		/// loaded assemblies' types.
		/// </summary>
		public static object Deserialize(string filename) {
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);
			XmlElement root = doc.DocumentElement;
			// The first type whose simple name matches wins; the namespace is not compared.
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try {
					types = asm.GetTypes();
					}
				catch (ReflectionTypeLoadException e) {
					// Types holds the types that did load and null for the others, hence the null
					// check below.
					types = e.Types;
					}
				foreach (Type t in types) {
					if (t != null && t.Name == root.Name)
						return ReadParent(root, t);
					}
				}
			throw new ApplicationException(String.Format("No Type found for element {0}", root.Name));
			}
		
		static object ReadParent(XmlElement node, Type t) {
			// The true flag allows a non-public parameterless constructor.
			object obj = Activator.CreateInstance(t, true);
			PropertyInfo[] propArray = t.GetProperties(
				BindingFlags.Public |
				BindingFlags.Instance |
				BindingFlags.NonPublic |
				BindingFlags.FlattenHierarchy);
			
			foreach (PropertyInfo pi in propArray) {
				// Same precedence as the writer: XmlParent, then XmlAttribute, then XmlElement. A
				// property with no matching node keeps the value the constructor gave it.
				if (pi.GetCustomAttributes(typeof(XmlParentAttribute), true).Length == 1) {
					// Takes the first child element with the property's name.
					XmlElement child = node[pi.Name];
					if (child != null)
						pi.SetValue(obj, ReadParent(child, pi.PropertyType), null);
					}
				else if (pi.GetCustomAttributes(typeof(XmlAttributeAttribute), true).Length == 1) {
					XmlAttribute attr = node.Attributes[pi.Name];
					if (attr != null)
						pi.SetValue(obj, FromInvariantString(attr.Value, pi.PropertyType), null);
					}
				else if (pi.GetCustomAttributes(typeof(XmlElementAttribute), true).Length == 1) {
					XmlElement child = node[pi.Name];
					if (child != null)
						pi.SetValue(obj, ReadObject(child, pi.PropertyType), null);
					}
				}
			return obj;
			}
		
		/// <summary>
		/// For an array the length comes from the number of item elements; an item marked
		/// null="True" is left at the element type's default.
		/// </summary>
		static object ReadObject(XmlElement node, Type t) {
			if (!t.IsArray)
				return FromInvariantString(node.InnerText, t);
			
			Type eltType = t.GetElementType();
			XmlNodeList items = node.SelectNodes("items/item");
			Array a = Array.CreateInstance(eltType, items.Count);
			for (int z = 0; z < items.Count; z++) {
				XmlElement item = (XmlElement) items[z];
				if (item.GetAttribute("null") != Boolean.TrueString)
					a.SetValue(FromInvariantString(item.InnerText, eltType), z);
				}
			return a;
			}
		
		static object FromInvariantString(string s, Type t) {
			return TypeDescriptor.GetConverter(t).ConvertFromInvariantString(s);
			}
		
		static void ProcessParent(string name, object obj, XmlWriter writer) {
			if (obj == null)
				return;

			writer.WriteStartElement(name);
			
			PropertyInfo[] propArray = obj.GetType().GetProperties(
				BindingFlags.Public |
				BindingFlags.Instance |
				BindingFlags.NonPublic |
				BindingFlags.FlattenHierarchy);
			// XmlWriter takes attributes only before the node's first child element, so the
			// properties written as attributes come first; the others keep their order.
			propArray = propArray.OrderBy(p => p.IsDefined(typeof(XmlAttributeAttribute), true)
				&& !p.IsDefined(typeof(XmlParentAttribute), true) ? 0 : 1).ToArray();
			
			foreach (PropertyInfo pi in propArray) {
				// Indexers and set-only properties have no single value to write.
				if (!pi.CanRead || pi.GetIndexParameters().Length > 0)
					continue;
				object val = pi.GetValue(obj, null);
				if (val == null)
					continue;
				
				XmlParentAttribute[] pAttribs = (XmlParentAttribute[]) pi.GetCustomAttributes(typeof(XmlParentAttribute), true);
			
				// A nested parent element is named after the property, not after its type.
				if (pAttribs.Length == 1)
					ProcessParent(pi.Name, val, writer);
				else {
					XmlAttributeAttribute[] aAttribs = (XmlAttributeAttribute[]) pi.GetCustomAttributes(typeof(XmlAttributeAttribute), true);
					if (aAttribs.Length == 1) {
						// An array here makes GetInvariantString throw ArgumentException.
						writer.WriteAttributeString(pi.Name, GetInvariantString(val));
						}
					else {
						XmlElementAttribute[] eAttribs = (XmlElementAttribute[]) pi.GetCustomAttributes(typeof(XmlElementAttribute), true);
						if (eAttribs.Length == 1) {
							writer.WriteStartElement(pi.Name);
							ProcessObject(val, writer);							
							writer.WriteEndElement();
							}
						}
					}
				}
			
			writer.WriteEndElement();
			}
			
		/// <summary>
		/// For example a string array {"a", null} becomes an items element with count="2" and
		/// type="String", holding item index="0" with text a and item index="1" with null="True".
		/// </summary>
		static void ProcessObject(object o, XmlWriter writer) {
			if (o == null)
				throw new ArgumentNullException("o");
			
			Type t = o.GetType();
			if (t.IsArray) {
				Type eltType = t.GetElementType();
				Array a = (Array) o;
				// Only one-dimensional arrays are written, as one flat run of item elements.
				if (a.Rank != 1)
					throw new NotSupportedException(String.Format("Array rank {0} of object Type {1}", a.Rank, t.Name));
				
				writer.WriteStartElement("items");
				writer.WriteAttributeString("count", a.Length.ToString());
				writer.WriteAttributeString("type", eltType.Name);
				for (int z = 0; z < a.Length; z++) {
					writer.WriteStartElement("item");
					writer.WriteAttributeString("index", z.ToString());
					object oElt = a.GetValue(z);
					if (oElt == null)
						writer.WriteAttributeString("null", Boolean.TrueString);
					else
						writer.WriteString(GetInvariantString(oElt));

					writer.WriteEndElement();
					}
				writer.WriteEndElement();
				}
			else
				writer.WriteString(GetInvariantString(o));
			}

		static string GetInvariantString(object o) {
			if (o == null)
				throw new ArgumentNullException("o");
				
			if (o.GetType().IsArray)
				throw new ArgumentException("Arrays cannot be converted to a string");
			
			if (convs == null)
				convs = new Dictionary<Type, TypeConverter>();
			
			TypeConverter conv = null;
			if (convs.ContainsKey(o.GetType())) {
				conv = convs[o.GetType()];
				}
			else {
				// The converter found for this instance is then reused for every later value of
				// the same runtime type.
				conv = TypeDescriptor.GetConverter(o);
				if (conv != null)
					convs.Add(o.GetType(), conv);
				}
				
			if (conv == null)
				throw new ApplicationException(String.Format("No TypeConverter found for Type {0}", o.GetType().FullName));
			
			return conv.ConvertToInvariantString(o);
			}
	} // XmlCustomSerializer

	/// <summary>
	/// Wraps each property of the default descriptor in an OptionPropertyDescriptor so that grids
	/// show short names. Passing true to TypeDescriptor asks for the default reflection data, which
	/// keeps these calls from coming back into this same implementation.
	/// </summary>
	public class OptionTypeDescriptor : ICustomTypeDescriptor {
		public PropertyDescriptorCollection GetProperties(Attribute[] attributes) {
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, attributes, true);
			PropertyDescriptorCollection pdc2 = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor pd in pdc) {
				pdc2.Add(new OptionPropertyDescriptor(pd));
				}
			return pdc2;
			}
		public PropertyDescriptorCollection GetProperties() {
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, true);
			PropertyDescriptorCollection pdc2 = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor pd in pdc) {
				pdc2.Add(new OptionPropertyDescriptor(pd));
				}
			return pdc2;
			}
		public AttributeCollection GetAttributes() {
			return TypeDescriptor.GetAttributes(this, true);
			}
		public string GetClassName() {
			return TypeDescriptor.GetClassName(this, true);
			}
		public string GetComponentName() {
			return TypeDescriptor.GetComponentName(this, true);
			}
		public TypeConverter GetConverter() {
			return TypeDescriptor.GetConverter(this, true);
			}
		public EventDescriptor GetDefaultEvent() {
			return TypeDescriptor.GetDefaultEvent(this, true);
			}
		public PropertyDescriptor GetDefaultProperty() {
			return TypeDescriptor.GetDefaultProperty(this, true);
			}
		public object GetEditor(Type editorBaseType) {
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
			}
		public EventDescriptorCollection GetEvents(Attribute[] attributes) {
			return TypeDescriptor.GetEvents(this, attributes, true);
			}
		public EventDescriptorCollection GetEvents() {
			return TypeDescriptor.GetEvents(this, true);
			}
		/// <summary>
		/// Every property belongs to this object itself, so the grid reads and writes values on it
		/// directly.
		/// </summary>
		public object GetPropertyOwner(PropertyDescriptor pd) {
			return this;
			}
		}

	/// <summary>
	/// Passes every member through to the wrapped descriptor; the display name is the property's
	/// ShortName where it has one.
	/// </summary>
	public class OptionPropertyDescriptor : PropertyDescriptor {
		PropertyDescriptor pd;
		/// <summary>
		/// The base constructor copies the wrapped descriptor's name and attributes.
		/// </summary>
		public OptionPropertyDescriptor(PropertyDescriptor pd) : base(pd) {
			this.pd = pd;
			}
		public override string DisplayName {
			get {
				// The lookup gives null when the property has no ShortName, and the normal display
				// name is used.
				ShortNameAttribute sn = (ShortNameAttribute) pd.Attributes[typeof(ShortNameAttribute)];
				return sn != null ? sn.ShortName : pd.DisplayName;
				}
			}
		public override Type ComponentType { get { return pd.ComponentType; } }
		public override bool IsReadOnly { get { return pd.IsReadOnly; } }
		public override Type PropertyType { get { return pd.PropertyType; } }
		public override bool CanResetValue(object component) {
			return pd.CanResetValue(component);
			}
		public override object GetValue(object component) {
			return pd.GetValue(component);
			}
		public override void ResetValue(object component) {
			pd.ResetValue(component);
			}
		public override void SetValue(object component, object value) {
			pd.SetValue(component, value);
			}
		public override bool ShouldSerializeValue(object component) {
			return pd.ShouldSerializeValue(component);
			}
		}
} // ns
