/*
 * Keeps a list of QAProtocolGas wrappers in step with the ProtocolGas child elements of one parent
 * node. Setup wraps the existing children in document order, CreateNew appends a new element
 * together with its wrapper, and each Remove overload deletes both the element and the wrapper.
 * Item and Remove take 1-based indexes, while Item0 and Remove0 take 0-based ones.
 */
using ZaltaDex;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    [VB6Object("TalvaRo.QAProtocolGasCollection")]
    public class QAProtocolGasCollection : System.Collections.IEnumerable, IEnumerable<QAProtocolGas>
    {
        private const string cstrElementName = "ProtocolGas";

        /// <summary>
        /// The node whose ProtocolGas children this collection mirrors; it is null until Setup
        /// runs.
        /// </summary>
        private global::System.Xml.XmlNode mParentNode;

        /// <summary>
        /// Holds one wrapper per child element in the same order, which is what allows the
        /// index-based methods to find the right node.
        /// </summary>
        private List<QAProtocolGas> mcol = new List<QAProtocolGas>();

        protected internal QAProtocolGasCollection()
        {
        }

        internal void Setup(XmlNode objParentNode)
        {
            mParentNode = objParentNode;

            XmlNodeList nodelistParent;
            XmlNode nodeElement;

            QAProtocolGas objProtocolGas;

            // A bare element name as the XPath selects only direct children named ProtocolGas.
            nodelistParent = mParentNode.SelectNodes(cstrElementName);

            if ((nodelistParent is object))
            {
                foreach (XmlNode nodeElement_loopVariable in nodelistParent)
                {
                    nodeElement = nodeElement_loopVariable;
                    objProtocolGas = new QAProtocolGas();
                    objProtocolGas.Setup(nodeElement);
                    mcol.Add(objProtocolGas);
                }

                nodeElement = null;
            }
        }

        public XmlNode ParentNode
        {
            get
            {
                return mParentNode;
            }
        }

        public QAProtocolGas CreateNew()
        {
            XmlNode nodeElement;
            QAProtocolGas objProtocolGas;
            // Creates an empty ProtocolGas element under the parent; its fields are filled later
            // through the returned wrapper.
            nodeElement = UtilityXMLDOMFunctions.CreateElement(mParentNode, cstrElementName, "");
            objProtocolGas = new QAProtocolGas();
            objProtocolGas.Setup(nodeElement);

            mcol.Add(item: objProtocolGas);

            return objProtocolGas;
        }

        public int Count
        {
            get
            {
                return mcol.Count;
            }
        }

        /// <summary>
        /// 1-based: Item(1) returns mcol[0]; an index of 0 or greater than Count throws from the
        /// list indexer.
        /// </summary>
        public QAProtocolGas Item(int Index1)
        {
            return mcol[Index1 - 1];
        }

        public QAProtocolGas Item0(int Index0)
        {
            return mcol[Index0];
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerator<QAProtocolGas> GetEnumerator()
        {
            return mcol.GetEnumerator();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The element is detached from the XML before the wrapper leaves the list, so if
        /// RemoveChild throws, the list is left unchanged.
        /// </summary>
        public void Remove(int Index1)
        {
            QAProtocolGas objProtocolGas = mcol[Index1 - 1];
            mParentNode.RemoveChild(objProtocolGas.rootNode);
            mcol.Remove(objProtocolGas);
        }

        public void Remove0(int Index0)
        {
            // Converts to 1-based, so Remove0(0) calls Remove(1), which removes mcol[0].
            Remove(Index0 + 1);
        }

        /// <summary>
        /// This overload takes the object out of the list by reference, and its element from under
        /// the parent node.
        /// </summary>
        public void Remove(QAProtocolGas gas)
        {
            // The XML is touched only when the wrapper was actually in this list; otherwise the
            // call does nothing.
            if (mcol.Remove(gas))
                mParentNode.RemoveChild(gas.rootNode);
        }
    }
}
