using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using sydeTix.Logger;

namespace StreamSerializing
{
    /// <summary>
    /// Exchanges ObjectType values over text streams as XML messages, each ended by a single '\0'
    /// character.
    /// </summary>
    public class StreamSerializer< ObjectType >
    {
        #region Private data fields

        private readonly IAppLog _log;

        #endregion

        #region Constructors

        public StreamSerializer( IAppLog log )
        {
            _log = log;
        }


        #endregion

        #region Write methods

        public void WriteObject( StreamWriter stm,
                                 ObjectType   obj )
        {
            // turning off buffering is good - for short messages it makes sense. Especially, if the stream is not flushed explicitly
            stm.AutoFlush = true;

            var      sb  = new StringBuilder();
            TextWriter   tw  = new StringWriter( sb );
            var  xsr = new XmlSerializer( typeof( ObjectType ) );
            var      xml = null as string;

            xsr.Serialize( tw, obj );

            // ReadString splits messages on this '\0', so the terminator must come after the whole
            // XML text.
            sb.Append('\0');
            xml = sb.ToString();

            stm.Write( xml );
            stm.Flush();
        }
	    #endregion

        #region Read methods

        public ObjectType ReadObject( StreamReader stm )
        {
            var xml = ReadString( stm );

            // If xml is null it means that we lost an infromation
            if ( xml == null )
            {
                _log.Info( "Lost connection when reading {0} object", typeof( ObjectType ) );
                // The caller gets null for reference types and the zero value for value types.
                return default( ObjectType );
            }

            var obj = Deserialize( xml );

            // For a value-type ObjectType this never holds, so nothing is logged.
            if ( obj == null )
                _log.Error( "Deserialization error. Object: {0}. Xml: '{1}'", typeof( ObjectType ), xml );

            return obj;
        }

        /// <summary>
        /// Reads the first string from a stream.
        /// </summary>
        private string ReadString( StreamReader stm )
        {
            var str = new char[ 10000 ];
            int i   = 0;

            for (;;)
            {
                int c = stm.Read();

                // Cannot read. The stream is corrupted, so return null
                if ( c == -1 )
                {
                    // End of stream before a '\0' means the partial message is dropped and null is
                    // returned.
                    return null;
                }

                // Stream is exceeding its rights. Return null as the stream is corrupted
                if ( i == str.Length )
                {
                    // The size check runs before the terminator check, so a message is accepted
                    // only up to 9999 characters; 10000 characters followed by '\0' still returns
                    // null.
                    return null;
                }

                // If we got to the end of a string, finish
                if ( c == '\0' )
                {
                    var result = new string( str, 0, i );
                    return result;
                }
                // Continue loop
                else
                {
                    str[ i++ ] = (char)c;
                }
            }
        }

        private ObjectType Deserialize( string xml )
        {
            var  xsr    = new XmlSerializer( typeof( ObjectType ) );
            TextReader   tr     = new StringReader( xml );
            // DTDs are rejected and no resolver is set, so the text cannot pull in external
            // entities.
            XmlReader    xr     = XmlReader.Create( tr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null } );
            ObjectType   result = (ObjectType)xsr.Deserialize( xr );

            return result;
        }
        #endregion
    }
}
