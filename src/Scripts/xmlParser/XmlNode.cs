using System.Collections.Generic;

namespace CyteTec.XML
{
	/// <summary>
	/// Nodo de un Xml: nombre, valor, padre e hijos
	/// </summary>
	public class XmlNode
	{
		private readonly List<XmlNode> children = new List<XmlNode>();

		public XmlNode (Xml owner, string name, string value, XmlNode parent)
		{
			Owner = owner;
			Name = name;
			Value = value;
			Parent = parent;
		}

		public Xml Owner { get; private set; }
		public string Name { get; private set; }
		public string Value { get; private set; }
		public XmlNode Parent { get; private set; }
		public IList<XmlNode> Children { get { return children; } }

		public XmlNode AddChild (string name, string value)
		{
			XmlNode child = new XmlNode(Owner, name, value, this);
			children.Add(child);
			return child;
		}

		/// <summary>
		/// Los nodos de este árbol (hijos y nietos) cuyo nombre es el predicado
		/// </summary>
		public IEnumerable<XmlNode> GetNodes (string predicate)
		{
			foreach (XmlNode child in children) {
				if (child.Name == predicate) {
					yield return child;
				}
				foreach (XmlNode node in child.GetNodes(predicate)) {
					yield return node;
				}
			}
		}
	}
}
