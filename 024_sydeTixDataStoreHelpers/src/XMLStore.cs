/*
 * Wraps one XML file behind the data-store interface. Open creates a reader and writer for the
 * file's path, or reuses injected ones, and each read or write method then forwards to them while
 * holding a lock shared by all instances. Reads take that lock for reading, so they can overlap
 * one another. Writes, Open and Close take it for writing, so each runs alone. After most writes
 * the reader is reopened so later reads see the file the writer just saved. A separate schema
 * check parses the whole file against XSD rules and returns any exception it meets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.DataStoreHelpers
{
    /// <summary>
    /// This class represents an XML file based DataStore implementation
    /// It handles inserting, updating, deleting or quering any XML based resource through the XPath
    /// </summary>
    public class XMLStore : AbstractDataStore, IXML
    {
        /// <summary>
        /// XML store writer object
        /// </summary>
        private IXMLStoreWriter _storeWriter;
        /// <summary>
        /// XML store reader object
        /// </summary>
        private IXMLStoreReader _storeReader;

        /// <summary>
        /// Reader and writer stay null here; Open creates them from the descriptor's
        /// PhysicalResource.
        /// </summary>
        public XMLStore(IDatastoreDescriptor datastoreDescriptor)
            : base(datastoreDescriptor)
        {
        }

        public XMLStore(IDatastoreDescriptor datastoreDescriptor, IAppLog log) : base(datastoreDescriptor, log)
        {
        }

        /// <summary>
        /// Builds a default descriptor and fills in only the file path, so every other descriptor
        /// setting keeps its default.
        /// </summary>
        public XMLStore(string physicalResource) : base(new DatastoreDescriptor())
        {
            _datastoreDescriptor.PhysicalResource = physicalResource;
        }

        /// <summary>
        /// Injected helpers are kept because Open only builds new ones when these fields are null.
        /// </summary>
        public XMLStore(IXMLStoreWriter storeWriter, IXMLStoreReader storeReader, IDatastoreDescriptor datastoreDescriptor, IAppLog log)
            : base(datastoreDescriptor, log)
        {
            _storeWriter = storeWriter;
            _storeReader = storeReader;
        }

        public bool IsSchemaValid(out Exception validationException, string xsdPath = null)
        {
            // Uses the instance callback. It throws on errors, so the first error ends parsing and
            // is returned in validationException; warnings are passed to it but ignored.
            return IsSchemaValid(_datastoreDescriptor.PhysicalResource, out validationException, new ValidationEventHandler(ValidationCallBack), xsdPath);
        }

        /// <summary>
        /// Returns true only when the file exists and is read to the end without an exception
        /// escaping. A null or empty path, or a missing file, gives false with validationException
        /// still null. Any exception from parsing, schema loading or the callback is caught and
        /// returned in validationException.
        /// </summary>
        public static bool IsSchemaValid(string physicalResource, out Exception validationException, ValidationEventHandler validationCallBack, string xsdPath = null)
        {
            XmlReader xmlReader = null;
            bool isSchemaValid = false;
            validationException = null;

            try
            {
                //validate XML file if xml file exists
                //log errors and warnings during schema validation
                if (!string.IsNullOrEmpty(physicalResource) && File.Exists(physicalResource))
                {
                    validationException = null;

                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.ValidationType = ValidationType.Schema;
                    // Lets schemaLocation hints inside the document pull in schemas, in addition
                    // to any xsdPath given.
                    settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
                    // Warnings reach the callback too; whether they fail the check depends on what
                    // that callback does.
                    settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                    settings.ValidationEventHandler += validationCallBack;

                    if (!string.IsNullOrEmpty(xsdPath))
                    {
                        // A null namespace makes the schema's own targetNamespace be used.
                        settings.Schemas.Add(null, xsdPath);
                    }

                    // The file is read through SecuredXML, not opened directly, so validation
                    // sees the same content the store works with.
                    xmlReader = XmlReader.Create(SecuredXML.ReadXMLWithReader(physicalResource, SecuredXML.UnSecureOption.None), settings);

                    //Parse the file and validate
                    if (xmlReader != null)
                    {
                        // Validation happens only as nodes are read, so the whole document must be
                        // consumed. With a callback that does not throw, errors do not stop this
                        // loop and the result is still true.
                        while (xmlReader.Read()) { /*Do the reading job in this loop*/ }
                        xmlReader.Close();
                        isSchemaValid = true;
                    }
                }
            }
            catch (Exception xmlFileReadExeception)
            {
                validationException = xmlFileReadExeception;
                // Closes the reader here too, because the normal Close after the loop is skipped
                // when Read throws.
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
            }
            return isSchemaValid;
        }

        private void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            // Only Error severity throws; Warning returns normally, so a document with only
            // warnings passes.
            if (args.Severity == XmlSeverityType.Error)
            {
                throw args.Exception;
            }
        }

        /// <summary>
        /// Static, so every XMLStore in the process shares it, and writes to different files still
        /// wait for one another. Each acquire waits up to 32767 milliseconds and throws if the lock
        /// is not granted.
        /// </summary>
        protected static ReaderWriterLock _eventReadWriteLock = new ReaderWriterLock();

        #region IDataStore Implementation

        public override bool Open(accessType requestedAccess)
        {
            bool bResult = false;

            try
            {
                // Close is called before the lock is taken because Close acquires and releases the
                // same lock itself.
                Close();

                _eventReadWriteLock.AcquireWriterLock(32767);

                IsOpen = false;

                // ReadOnly needs only the reader. No writer is created, so every write method
                // returns false on a store opened this way.
                if (accessType.ReadOnly == requestedAccess)
                {
                    if (_storeReader == null)
                        _storeReader = new XMLStoreReader(_datastoreDescriptor.PhysicalResource, _log);

                    bResult = _storeReader.Open();
                    IsOpen = true;
                }
                else if (accessType.ReadWrite == requestedAccess && DatastoreInfo.AllowedAccess != accessType.ReadOnly)
                {
                    if (_storeWriter == null)
                        _storeWriter = new XMLStoreWriter(_datastoreDescriptor.PhysicalResource, _log);

                    bResult = _storeWriter.Open();

                    if (_storeReader == null)
                        _storeReader = new XMLStoreReader(_datastoreDescriptor.PhysicalResource, _log);

                    bResult = _storeReader.Open();

                    // IsOpen is set whether or not the helpers' Open calls returned true.
                    IsOpen = true;
                }
                else//User asked for extra access that we can't provide
                {
                    // Propagates after the finally releases the lock, so the caller gets the
                    // exception and the store stays closed with IsOpen false.
                    throw new InSufficientPrivilegeException();
                }
            }
            finally
            {
                _eventReadWriteLock.ReleaseWriterLock();
            }
            return bResult;
        }

        public override void Dispose()
        {
            Close();
        }

        public override bool Close()
        {
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireWriterLock(32767);

                // The writer's Close drops its document and file reader and returns true. The
                // reader is closed after it, so when a reader exists the method returns the
                // reader's result.
                if (_storeWriter != null)
                    bResult = _storeWriter.Close();

                if (_storeReader != null)
                    bResult = _storeReader.Close();

                // With IsOpen false, every get or set method returns false until Open is called
                // again.
                IsOpen = false;
            }
            finally
            {
                _eventReadWriteLock.ReleaseWriterLock();
            }
            return bResult;
        }

        #region IXMLReader Implementation
        /// <summary>
        /// Like the other reads below, this takes the shared lock for reading, so reads may overlap
        /// each other but never a write. It returns false with itemValue null when no reader exists
        /// or the store is closed.
        /// </summary>
        public bool GetItem(string itemName, out object itemValue)
        {
            itemValue = null;
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireReaderLock(32767);

                if ((_storeReader == null) || (IsOpen == false))
                    return bResult;

                return _storeReader.GetItem(itemName, out itemValue);
            }
            finally
            {
                _eventReadWriteLock.ReleaseReaderLock();
            }
        }

        public bool GetItemAsOuterXml(string itemName, out object itemValue)
        {
            bool bResult = false;
            itemValue = null;

            try
            {
                _eventReadWriteLock.AcquireReaderLock(32767);

                if ((_storeReader == null) || (IsOpen == false))
                    return bResult;

                return _storeReader.GetItemAsOuterXml(itemName, out itemValue);
            }
            finally
            {
                _eventReadWriteLock.ReleaseReaderLock();
            }
        }

        public bool GetAllChildNodes(string itemName, out object itemValue)
        {
            itemValue = null;
            bool bResult = false;
            try
            {
                _eventReadWriteLock.AcquireReaderLock(32767);

                if ((_storeReader == null) || (IsOpen == false))
                    return bResult;

                return _storeReader.GetAllChildNodes(itemName, out itemValue);
            }
            finally
            {
                _eventReadWriteLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The attribute name and value narrow which node is read; the matching itself is done by
        /// the reader.
        /// </summary>
        public bool GetItem(string itemName, string attributeName, string attributeValue, out object itemValue)
        {
            itemValue = null;
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireReaderLock(32767);

                if ((_storeReader == null) || (IsOpen == false))
                    return bResult;

                return _storeReader.GetItem(itemName, attributeName, attributeValue, out itemValue);
            }
            finally
            {
                _eventReadWriteLock.ReleaseReaderLock();
            }
        }

        public bool GetAllItems(string itemName, out object itemValue)
        {
            itemValue = null;
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireReaderLock(32767);

                if ((_storeReader == null) || (IsOpen == false))
                    return bResult;

                return _storeReader.GetAllItems(itemName, out itemValue);
            }
            finally
            {
                _eventReadWriteLock.ReleaseReaderLock();
            }
        }

        public bool GetItems(string itemName, out object itemValue)
        {
            itemValue = null;
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireReaderLock(32767);

                if ((_storeReader == null) || (IsOpen == false))
                    return bResult;

                return _storeReader.GetItems(itemName, out itemValue);
            }
            finally
            {
                _eventReadWriteLock.ReleaseReaderLock();
            }
        }

        public bool GetItemsAsOuterXml(string itemName, out object itemValue)
        {
            itemValue = null;
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireReaderLock(32767);

                if ((_storeReader == null) || (IsOpen == false))
                    return bResult;

                return _storeReader.GetItemsAsOuterXml(itemName, out itemValue);
            }
            finally
            {
                _eventReadWriteLock.ReleaseReaderLock();
            }
        }

        public bool GetView(string conditionString, out object itemValue)
        {
            bool bResult = true;
            itemValue = new object();
            return bResult;
        }
        #endregion

        #region IXMLWriter Implementation

        /// <summary>
        /// Writes take the lock for writing, so no read runs while the file is being saved. The
        /// writer prefixes itemName with '/', selects it under the document element, sets that
        /// node's inner XML from the string value and saves the file. A missing node gives false.
        /// </summary>
        public bool SetStoreItem(string itemName, object itemValue)
        {
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireWriterLock(32767);

                if ((_storeWriter == null) || (IsOpen == false))
                    return bResult;

                return _storeWriter.SetStoreItem(itemName, itemValue);
            }
            finally
            {
                // Reopens the reader after the write so later reads see the saved file. This runs
                // even on the early return, and is skipped if no reader was ever created.
                if (_storeReader != null)
                    _storeReader.Open();
                _eventReadWriteLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The writer appends a new element under the parent path and sets attributes from each
        /// dictionary's "name" and "value" keys before saving. A missing parent gives false.
        /// </summary>
        public bool CreateStoreItem(string parentXpath, string newXMLElementName, List<Dictionary<string, string>> attributeList, object elementInnerXML)
        {
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireWriterLock(32767);

                if ((_storeWriter == null) || (IsOpen == false))
                    return bResult;

                return _storeWriter.CreateStoreItem(parentXpath, newXMLElementName, attributeList, elementInnerXML);
            }
            finally
            {
                if (_storeReader != null)
                    _storeReader.Open();
                _eventReadWriteLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The writer parses innerXML as a separate document and imports its top-level nodes under
        /// the parent, so innerXML must be one well-formed XML document.
        /// </summary>
        public bool AppendNodeAsInnerXml(string parentXPath, string innerXML)
        {
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireWriterLock(32767);

                if ((_storeWriter == null) || (IsOpen == false))
                    return bResult;

                return _storeWriter.AppendNodeAsInnerXml(parentXPath, innerXML);
            }
            finally
            {
                if (_storeReader != null)
                    _storeReader.Open();
                _eventReadWriteLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The writer removes the first node that matches the path from its parent, then saves; no
        /// match gives false.
        /// </summary>
        public bool RemoveStoreItem(string NodeXPath)
        {
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireWriterLock(32767);

                if ((_storeWriter == null) || (IsOpen == false))
                    return bResult;

                return _storeWriter.RemoveStoreItem(NodeXPath);
            }
            finally
            {
                if (_storeReader != null)
                    _storeReader.Open();
                _eventReadWriteLock.ReleaseWriterLock();
            }
        }

        public bool SetStoreItem(string itemName, string attributeName, string attributeValue, string itemValue)
        {
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireWriterLock(32767);

                if ((_storeWriter == null) || (IsOpen == false))
                    return bResult;

                return _storeWriter.SetStoreItem(itemName, attributeName, attributeValue, itemValue);
            }
            finally
            {
                if (_storeReader != null)
                    _storeReader.Open();
                _eventReadWriteLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The writer rewrites the whole file from data through XMLDataSerializer. This is the one
        /// write whose finally block does not reopen the reader.
        /// </summary>
        public bool SerializeAllItems(object data, Type type)
        {
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireWriterLock(32767);

                if ((_storeWriter == null) || (IsOpen == false))
                    return bResult;
                return _storeWriter.SerializeAllItems(data, type);
            }
            finally
            {
                _eventReadWriteLock.ReleaseWriterLock();
            }
        }
        #endregion

        #region IXMLDataSerializer

        /// <summary>
        /// Reads the whole file back as an object of the given type through the reader, under the
        /// read lock.
        /// </summary>
        public bool DeserializeAllItems(Type type, out object data)
        {
            data = null;
            bool bResult = false;
            try
            {
                _eventReadWriteLock.AcquireReaderLock(32767);

                if ((_storeReader == null) || (IsOpen == false))
                    return bResult;

                return _storeReader.DeserializeAllItems(type, out data);
            }
            finally
            {
                _eventReadWriteLock.ReleaseReaderLock();
            }
        }
        #endregion

        #region IXMLReaderExtension
        public bool GetAttributesAndValue(string itemName, out object itemValue)
        {
            itemValue = null;
            bool bResult = false;
            try
            {
                _eventReadWriteLock.AcquireReaderLock(32767);

                if ((_storeReader == null) || (IsOpen == false))
                    return bResult;

                return _storeReader.GetAttributesAndValue(itemName, out itemValue);
            }
            finally
            {
                _eventReadWriteLock.ReleaseReaderLock();
            }
        }

        public bool GetAttribute(string itemName, string attributeName, out string attributeValue)
        {
            // On the early return the caller gets an empty string rather than null.
            attributeValue = string.Empty;
            bool bResult = false;
            try
            {
                _eventReadWriteLock.AcquireReaderLock(32767);

                if ((_storeReader == null) || (IsOpen == false))
                    return bResult;

                return _storeReader.GetAttribute(itemName, attributeName, out attributeValue);
            }
            finally
            {
                _eventReadWriteLock.ReleaseReaderLock();
            }
        }
        #endregion

        #region IXMLWriterExtension

        /// <summary>
        /// If the path matches nothing, the writer creates the last element, and one more parent
        /// level when needed, as long as the node above them exists. For example, for a/b/c with
        /// only a present, it builds b containing c and appends it to a. The file is saved in every
        /// case that reaches the end.
        /// </summary>
        public bool SetAttribute(string itemName, string attributeName, string attributeValue)
        {
            bool bResult = false;

            try
            {
                _eventReadWriteLock.AcquireWriterLock(32767);

                if ((_storeWriter == null) || (IsOpen == false))
                    return bResult;

                return _storeWriter.SetAttribute(itemName, attributeName, attributeValue);
            }
            finally
            {
                if (_storeReader != null)
                    _storeReader.Open();
                _eventReadWriteLock.ReleaseWriterLock();
            }
        }

        #endregion

        #endregion
    }
}
