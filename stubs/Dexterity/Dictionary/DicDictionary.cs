// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the dictionary model. Dex.dic is
// this stand-in's own plain XML format, read with System.Xml; see the sample Dex.dic beside it.
using System;
using System.Collections;
using System.Xml;

namespace Dexterity
{
	/// <summary>
	/// All products of the launch set, in launch order, as read from Dex.dic.
	/// </summary>
	public sealed class DicDictionary
	{
		#region Resource types

		public const int Table = 1;
		public const int Form = 2;
		public const int DataType = 6;
		public const int Composite = 7;
		public const int Format = 8;
		public const int Field = 18;
		public const int Procedure = 21;
		public const int Report = 23;
		public const int Message = 30;
		public const int Constant = 48;
		public const int Function = 62;

		/// <summary>
		/// XML element name to the runtime's resource type number.
		/// </summary>
		private static readonly Hashtable _elementTypes = CreateElementTypes();

		private static Hashtable CreateElementTypes()	{
			Hashtable types = new Hashtable();
			types["table"] = Table;
			types["form"] = Form;
			types["datatype"] = DataType;
			types["composite"] = Composite;
			types["format"] = Format;
			types["field"] = Field;
			types["procedure"] = Procedure;
			types["report"] = Report;
			types["message"] = Message;
			types["constant"] = Constant;
			types["function"] = Function;
			return types;
		}

		#endregion

		private string _instanceName;
		private ArrayList _products = new ArrayList();
		private Hashtable _productsById = new Hashtable();

		/// <summary>
		/// Reads a Dex.dic file: &lt;dictionary instance="…"&gt; with one &lt;product id name&gt; per
		/// product and, inside, one element per resource (see the sample Dex.dic). A product marked
		/// builtin is the runtime's own (its Script Explorer): scripts run in it, but it is not in
		/// the launch set.
		/// </summary>
		public DicDictionary(string path)	{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			XmlElement root = doc.DocumentElement;
			_instanceName = Attr(root, "instance", "Dex");
			foreach (XmlNode node in root.ChildNodes) {
				XmlElement productElement = node as XmlElement;
				if (productElement == null || productElement.Name != "product") {
					continue;
				}
				DicProduct product = new DicProduct(ShortAttr(productElement, "id", 0), Attr(productElement, "name", ""));
				foreach (XmlNode child in productElement.ChildNodes) {
					XmlElement element = child as XmlElement;
					if (element != null) {
						product.Add(CreateResource(product, element));
					}
				}
				if (!BoolAttr(productElement, "builtin")) {
					_products.Add(product);
				}
				_productsById[product.Id] = product;
			}
			foreach (DicProduct product in _productsById.Values) {
				product.Link(this);
			}
		}

		public string InstanceName	{
			get { return _instanceName; }
		}

		/// <summary>
		/// Products in launch order.
		/// </summary>
		public IList Products	{
			get { return _products; }
		}

		/// <summary>
		/// The main dictionary, product 0.
		/// </summary>
		public DicProduct MainProduct	{
			get { return GetProduct(0); }
		}

		/// <summary>
		/// Returns null for a product that is not in the launch set.
		/// </summary>
		public DicProduct GetProduct(int productId)	{
			if (productId < short.MinValue || productId > short.MaxValue) {
				return null;
			}
			return (DicProduct)_productsById[(short)productId];
		}

		private static DicResource CreateResource(DicProduct product, XmlElement element)	{
			if (!_elementTypes.ContainsKey(element.Name)) {
				throw new FormatException("Dex.dic: unknown element <" + element.Name + "> in product " + product.Id + ".");
			}
			int type = (int)_elementTypes[element.Name];
			switch (type) {
				case DataType:
					return new DicDataType(product, element);
				case Field:
					return new DicField(product, element);
				case Table:
					return new DicTable(product, element);
				case Form:
					return new DicForm(product, element);
				default:
					return new DicResource(product, type, element);
			}
		}

		#region XML helpers

		internal static string Attr(XmlElement element, string name, string defaultValue)	{
			return element.HasAttribute(name) ? element.GetAttribute(name) : defaultValue;
		}

		internal static short ShortAttr(XmlElement element, string name, short defaultValue)	{
			return element.HasAttribute(name) ? short.Parse(element.GetAttribute(name)) : defaultValue;
		}

		internal static bool BoolAttr(XmlElement element, string name)	{
			return element.HasAttribute(name) && XmlConvert.ToBoolean(element.GetAttribute(name));
		}

		/// <summary>
		/// The texts of the child elements with the given name, in order.
		/// </summary>
		internal static ArrayList Children(XmlElement element, string name)	{
			ArrayList texts = new ArrayList();
			foreach (XmlNode node in element.ChildNodes) {
				if (node is XmlElement && node.Name == name) {
					texts.Add(node.InnerText);
				}
			}
			return texts;
		}

		#endregion
	}

	/// <summary>
	/// One product (dictionary) of the launch set, with its resources by type, id and name. Names
	/// are looked up case-insensitively, as the runtime does.
	/// </summary>
	public sealed class DicProduct
	{
		private short _id;
		private string _name;
		private Hashtable _byId = new Hashtable();
		private Hashtable _byName = new Hashtable();
		private DicDictionary _dictionary;

		internal DicProduct(short id, string name)	{
			_id = id;
			_name = name;
		}

		public short Id	{
			get { return _id; }
		}

		public string Name	{
			get { return _name; }
		}

		public DicDictionary Dictionary	{
			get { return _dictionary; }
		}

		/// <summary>
		/// Returns null when the product has no resource of that type and id.
		/// </summary>
		public DicResource GetResource(int type, int id)	{
			Hashtable resources = (Hashtable)_byId[type];
			return resources == null ? null : (DicResource)resources[id];
		}

		public DicResource GetResource(int type, string name)	{
			Hashtable resources = (Hashtable)_byName[type];
			return resources == null || name == null ? null : (DicResource)resources[name];
		}

		/// <summary>
		/// The resources of one type in id order.
		/// </summary>
		public ArrayList GetResources(int type)	{
			ArrayList resources = new ArrayList();
			Hashtable byId = (Hashtable)_byId[type];
			if (byId != null) {
				resources.AddRange(byId.Values);
				resources.Sort(new DicResourceIdComparer());
			}
			return resources;
		}

		public DicField GetField(string name)	{
			return (DicField)GetResource(DicDictionary.Field, name);
		}

		public DicTable GetTable(string name)	{
			return (DicTable)GetResource(DicDictionary.Table, name);
		}

		public DicForm GetForm(string name)	{
			return (DicForm)GetResource(DicDictionary.Form, name);
		}

		internal void Add(DicResource resource)	{
			Hashtable byId = (Hashtable)_byId[resource.Type];
			if (byId == null) {
				byId = new Hashtable();
				_byId[resource.Type] = byId;
				_byName[resource.Type] = new Hashtable(StringComparer.OrdinalIgnoreCase);
			}
			if (byId.ContainsKey((int)resource.Id)) {
				throw new FormatException("Dex.dic: product " + _id + " has two resources of type " + resource.Type + " with id " + resource.Id + ".");
			}
			byId[(int)resource.Id] = resource;
			((Hashtable)_byName[resource.Type])[resource.Name] = resource;
		}

		/// <summary>
		/// Resolves names between resources once every product is read.
		/// </summary>
		internal void Link(DicDictionary dictionary)	{
			_dictionary = dictionary;
			foreach (Hashtable resources in _byId.Values) {
				foreach (DicResource resource in resources.Values) {
					resource.Link();
				}
			}
		}

		private sealed class DicResourceIdComparer : IComparer
		{
			public int Compare(object x, object y)	{
				return ((DicResource)x).Id.CompareTo(((DicResource)y).Id);
			}
		}
	}

	/// <summary>
	/// A dictionary resource: type, id and name. Composites, formats, procedures, functions,
	/// reports, messages and constants need no more than this and their attributes.
	/// </summary>
	public class DicResource
	{
		private DicProduct _product;
		private int _type;
		private short _id;
		private string _name;
		private XmlElement _element;

		internal DicResource(DicProduct product, int type, XmlElement element)	{
			_product = product;
			_type = type;
			_element = element;
			_id = DicDictionary.ShortAttr(element, "id", 0);
			_name = DicDictionary.Attr(element, "name", "");
		}

		public DicProduct Product	{
			get { return _product; }
		}

		public int Type	{
			get { return _type; }
		}

		public short Id	{
			get { return _id; }
		}

		public string Name	{
			get { return _name; }
		}

		/// <summary>
		/// The element it was read from, for attributes such as a constant's value or a message's
		/// text.
		/// </summary>
		public XmlElement Element	{
			get { return _element; }
		}

		public string GetAttribute(string name)	{
			return DicDictionary.Attr(_element, name, "");
		}

		internal virtual void Link()	{
		}
	}
}
