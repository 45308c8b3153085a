using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Linq;

namespace CyteTec.XML
{
	/// <summary>
	/// Permite realizar parseos desde XML
	/// </summary>
	public class Xml
	{
		private XPathDocument xPath;
		private XPathNavigator xPathNavitagor;
		private XmlNode root;

		/// <summary>
		/// Construcor
		/// </summary>
		/// <param name="xmlFile">XML completo a parsear</param>
		public Xml (string xmlFile)
		{
			// Creamos el PathDocument a partir del Text Reader inicializado con xmlFile
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Parse;
			// DTDs are parsed, but with no resolver no external DTD or entity is fetched.
			settings.XmlResolver = null;
			xPath = new XPathDocument(XmlReader.Create(new StringReader(xmlFile), settings));
			Init();
		}

		/// <summary>
		/// Nodo raíz del XML
		/// </summary>
		public XmlNode Root {
			get { return root; }
		}

		/// <summary>
		/// Parsea el XML
		/// </summary>
		public void Init ()
		{
			// Calling Init again rebuilds and replaces the tree.
			xPathNavitagor = xPath.CreateNavigator();
			
			// Seleccionamos el nodo raíz
			XPathNodeIterator node = xPathNavitagor.Select("/");
			
			// Creamos un XMLNode en el que almacenaremos todos los datos 
			node.MoveNext();
			root = new XmlNode(this, node.Current.Name, node.Current.Value, null);
			
			Iterate(node, root);
		}
		
		/// <summary>
		/// Itera el XML de forma recursiva
		/// </summary>
		/// <param name="xPathIterator">Nodo raíz</param>
		/// <param name="node">XmlNode en el que almacenaremos los datos iterados</param>
		private void Iterate(XPathNodeIterator xPathIterator, XmlNode node)
		{
			// "*" selects element children only; attributes, text and comments are not stored as
			// child nodes.
			XPathNodeIterator iterator = xPathIterator.Current.Select("*");

			while (iterator.MoveNext())
			{
				// A failing child is logged and skipped; its siblings are still read, so the tree
				// may be partial.
				try
				{
					// An element's Value is the concatenated text of all its descendants.
					XmlNode child = node.AddChild(iterator.Current.Name, iterator.Current.Value);

					if (iterator.Current.HasChildren)
					{
						Iterate(iterator, child);
					}
				}
				catch(System.Exception e)
				{
					Debug.Log("Excepcion al iterar XPathNodeIterator. Error : " + e.Message);
				}
			}
		}

		/// <summary>
		/// Intenta obtener los nodos que cumplan una condición a partir de la raíz de forma recursiva
		/// </summary>
		/// <param name="predicate">Condición por la que filtrar los elementos</param>
		public IEnumerable<XmlNode> GetNodes(string predicate)
		{

			// Siempre devolvemos (aunque sea vacio)
			return root.GetNodes(predicate);
		}

	}
}
