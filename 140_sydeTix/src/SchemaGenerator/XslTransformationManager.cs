/*
 * Runs an XSL stylesheet over an XML file and returns the output as a string, caching one loaded
 * stylesheet and parsed input document per pair of file names. XslTransformationManager.Transform
 * looks the pair up in a static dictionary and builds and initializes an XslTransformationInstance
 * on a miss. It then registers the caller's context object as an XSLT extension object under the
 * given namespace URI and asks the instance to transform. Both classes report failures through the
 * shared static log and a false return rather than by throwing. The manager constructor must run
 * before any transform, because it creates the cache and the log.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using sydeTix.Logger;


namespace sydeTix.SchemaGenerator
{
    class XslTransformationInstance
    {
        string _xslName;
        string _xmlName;

        XPathDocument _inputXML;
        XmlTextReader _xsltInstance;

        public XslTransformationInstance()
        {
        }

        ~XslTransformationInstance()
        {
        }

        public XslTransformationInstance(string xslName, string xmlName)
        {
            this._xslName = xslName;
            this._xmlName = xmlName;
        }

        XslCompiledTransform _xslTransform;
        public bool Initialize()
        {
            try
            {
                // The input is parsed once into an XPathDocument, so later transforms for this
                // pair reuse it and do not see changes made to the file afterwards.
                using( XmlTextReader xmlReader = new XmlTextReader( this._xmlName ) )
                {
                    // With no resolver, external resources are not loaded, and entities are
                    // expanded only from what the document itself declares.
                    xmlReader.XmlResolver = null;
                    xmlReader.EntityHandling = EntityHandling.ExpandEntities;
                    this._inputXML = new XPathDocument( xmlReader );
                }
                this._xsltInstance = new XmlTextReader( this._xslName );
                this._xsltInstance.XmlResolver = null;

                this._xslTransform = new XslCompiledTransform();
                this._xslTransform.Load(this._xsltInstance);

            }
            catch( Exception exp )
            {
                XslTransformationManager._log.Error("XSLTransformationInstance Initialize() failed with exception : {0}", exp );
                return false;
            }
            return true;
        }

        public bool PerformTransformation(XsltArgumentList xsltArgsList, out StringWriter strResultsWriter)
        {
            strResultsWriter = new StringWriter();
            try
            {
                XPathNavigator navigator = this._inputXML.CreateNavigator();
                this._xslTransform.Transform(navigator, xsltArgsList, strResultsWriter );
            }
            catch( Exception exp )
            {
                XslTransformationManager._log.Error("XSLTransformation PerformTransformation() failed with exception : {0}", exp);
                return false;
            }
            return true;
        }

    }

    public class XslTransformationManager
    {
        internal static IAppLog _log;
        static Dictionary< string, XslTransformationInstance > _xslTransformations;

        XsltArgumentList _xsltArgsList;

        public XslTransformationManager()
        {
            // Each new manager replaces the shared static cache and log, so stylesheets cached by
            // earlier managers are loaded again on their next use.
            XslTransformationManager._xslTransformations = new Dictionary<string, XslTransformationInstance>();
            this._xsltArgsList = new XsltArgumentList();
            XslTransformationManager._log = new AppLog( "", true );
        }

        public bool Transform(string xslName, string inputXmlName, object objSchemaContext, string namespaceURI, out string resultXml)
        {
            bool bResult = false;
            // The cache key is a plain concatenation; for example, "a.xsl" and "b.xml" give
            // "a.xslb.xml".
            string xslNameXmlName = xslName + inputXmlName;
            XslTransformationInstance tranformEntry = null;
            try
            {
                //Create a Xslt Transform, look it up in the set etc, etc...
                if( !XslTransformationManager._xslTransformations.TryGetValue( xslNameXmlName, out tranformEntry ) )
                {
                    tranformEntry = new XslTransformationInstance( xslName, inputXmlName );
                    // An instance whose Initialize failed is still used for this call but not
                    // cached, so the same names are loaded again on the next call.
                    if( tranformEntry.Initialize() )
                    {
                        XslTransformationManager._xslTransformations.Add( xslNameXmlName, tranformEntry );
                    }
                }

                //okay - now just do the transformation
                this._xsltArgsList.RemoveExtensionObject( namespaceURI );
                this._xsltArgsList.AddExtensionObject( namespaceURI, objSchemaContext );

                StringWriter strResultsWriter = null;
                bResult = tranformEntry.PerformTransformation(this._xsltArgsList, out strResultsWriter);
                if( bResult )
                {
                    //copy out the result strings
                    resultXml = strResultsWriter.ToString();
                    bResult = true;
                }
                else
                {
                    resultXml = "";    
                }



            }
            catch( Exception exp )
            {
                resultXml = "";
                _log.Error("XSL transformation failed, xmlName = {0}, xslName = {1}, namespaceURI = {2}, exception : {3}", inputXmlName, xslName, namespaceURI, exp);
            }
            return bResult;
        }

    }
}
