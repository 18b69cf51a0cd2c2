using System.Xml;
using System.Collections.Generic;
using System.Collections; // Needed For IEnumerable: But Creates VB Grief!
using System.ComponentModel;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    /// <summary>
    /// A collection of injections done within a linearity test.
    /// </summary>
    [VB6ObjectAttribute("TalvaRo.QALinearityInjectionCollection")]
    public class QALinearityInjectionCollection : IEnumerable<QALinearityInjection>
    {
        /// <summary>
        /// The constant name of each injection node.
        /// </summary>
        const string cstrElementName = "Injection";
        /// <summary>
        /// Keeps the same order as the Injection child nodes of mParentNode. Item, Item0 and Remove
        /// index into this list, so it must stay in step with the XML.
        /// </summary>
        List<QALinearityInjection> mcol = new List<QALinearityInjection>();


        private XmlNode mParentNode;

        protected internal QALinearityInjectionCollection()
        {
        }

        /// <summary>
        /// Wraps the existing Injection elements in document order. Only direct children named
        /// Injection are picked up; deeper or differently named nodes are ignored.
        /// </summary>
        internal void Setup(XmlNode objParentNode)
        {
            XmlNode objNode = null;
            XmlNodeList injNodes;
            QALinearityInjection objInjection = null;

            // Stored before the children are read, because CreateNew and Remove also work on this
            // node.
            mParentNode = objParentNode;
                
            injNodes = mParentNode.SelectNodes(cstrElementName);
            // With no matching children, the list stays empty and no injection is created.
            if (injNodes != null)
            {
                foreach(XmlNode injElem in injNodes)
                {
                    objNode = (XmlNode)injElem;
                    objInjection = new QALinearityInjection();
                    objInjection.Setup(objNode);
                    mcol.Add(objInjection);
                }
                objNode = null;
            }
        }

        /// <summary>
        /// The Parent Node. 
        /// </summary>
        public XmlNode ParentNode
        {get {return mParentNode;}}

        /// <summary>
        /// Creates a new member of this collection, returning it, and adding it to the collection.
        /// </summary>
        /// <returns>The new QALinearityInjection.</returns>
        public QALinearityInjection CreateNew()
        {
            XmlNode newNode = null;
            QALinearityInjection newQAInj = null;

            //-- Grab an XmlElement in the injection root Domnode...
            newNode = ZaltaDex.UtilityXMLDOMFunctions.CreateElement(mParentNode, cstrElementName, "");

            //-- Instantiate... 
            newQAInj = new QALinearityInjection();
            //-- and set the attribute 
            newQAInj.Setup(newNode);
            //-- add it to our internal collection...
            mcol.Add(newQAInj);

            // The new element has no content yet, so every property reads empty or zero until it
            // is set.
            return newQAInj;
        }

        /// <summary>
        /// The number of injections in the collection.
        /// </summary>
        public int Count { 
            // Counts wrapped objects, which matches the element count only while every change goes
            // through this class.
            get { return mcol.Count; } 
        }

        /// <summary>
        /// Return a linearity Injection by index (starting at 1).
        /// </summary>
        /// <param name="Index1">The index [1-n]</param>
        /// <returns>The injection.</returns>
        public QALinearityInjection Item(int Index1)
        {
            // One-based, for VB6 callers. 0 or a value above Count throws
            // ArgumentOutOfRangeException from the list.
            return mcol[Index1-1];
        }

        /// <summary>
        /// Return a linearity Injection by index (starting at 0). 
        /// </summary>
        /// <param name="Index0">The index [0-(n-1)]</param>
        /// <returns>The injection.</returns>
        public QALinearityInjection Item0(int Index0)
        {
            // Zero-based equivalent of Item. Out-of-range values throw as well.
            return mcol[Index0];
        }
        
        /// <summary>
        /// Get an enumerator for this collection.
        /// </summary>
        /// <returns>A (C#) Enumerator.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerator<QALinearityInjection> GetEnumerator()
        {
            // Walks the list in its current order. Adding or removing during the walk makes the
            // enumerator throw.
            return mcol.GetEnumerator();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic form is required by IEnumerable and simply forwards to the typed
            // enumerator.
            return GetEnumerator();
        }

        /// <summary>
        /// Remove a Linearity Injection by VB6 one based index.
        /// </summary>
        /// <param name="Index1">The VB6 one based index [1-n].</param>
        public void Remove(int Index1)
        {
            // The index is checked here first: a bad index throws before the XML is touched.
            QALinearityInjection objInjection = mcol[Index1-1];

            // The element is detached from the document first and then dropped from the list, so
            // both stay in the same order.
            mParentNode.RemoveChild(objInjection.rootNode);

            mcol.Remove(objInjection);
        }

        /// <summary>
        /// Remove a Linearity Injection by C# zero based index.
        /// </summary>
        /// <param name="Index0">The C# zero based index [0-(n-1)].</param>
        public void Remove0(int Index0)
        {
            // Converts to the one-based index, so the same range checks and XML removal apply.
            Remove( Index0+1 );
        }

        /// <summary>
        /// Remove a Linearity Injection.
        /// </summary>
        /// <param name="inj">The Linearity Injection to remove.</param>
        public void Remove(QALinearityInjection inj)
        {
            // By reference: the element is detached from the document as well. An injection that
            // is not in the list is ignored with no error.
            if (mcol.Remove(inj))
                mParentNode.RemoveChild(inj.rootNode);
        }

    }
}
