using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// Represents printer unique information
    /// </summary>
    public class PrinterInfo : BaseModel
    {
        private struct SimpleFields
        {
            public string Server;
            public string PrinterName;
            public string Path;
        }

        private SimpleFields _fields = new SimpleFields();

        /// <summary>
        /// Gets or sets printer server or host.
        /// </summary>
        public string Server
        {
            get { return _fields.Server; }
            set { SetValue(ref _fields.Server, value, "Server"); }
        }

        /// <summary>
        /// Gets or sets printer name.
        /// </summary>
        public string PrinterName
        {
            get { return _fields.PrinterName; }
            set { SetValue(ref _fields.PrinterName, value, "PrinterName"); }
        }

        /// <summary>
        /// Gets or sets printer path.
        /// </summary>
        public string Path
        {
            get { return _fields.Path; }
            set { SetValue(ref _fields.Path, value, "Path"); }
        }

        /// <summary />
        public override string ToString()
        {
            // The display text is Path alone, which may be null.
            return _fields.Path;
        }

        /// <inheritdoc />
        public override object Clone()
        {
            var clone = new PrinterInfo();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Sets values from another PrinterInfo.
        /// </summary>
        /// <param name="other">Another PrinterInfo to copy values from.</param>
        public void CopyFrom(PrinterInfo other)
        {
            _fields = other._fields;
            base.CopyFrom(other);
        }
    }
}
