using System;
using System.IO;
using System.Reflection;

namespace Belvetra.LinqJsonStar
{
    class HasPositionTextReader : TextReader
    {
        private TextReader _base;
        private bool cr;
        public int Position
        {
            get
            {
                // Reads the base reader's non-public position field by reflection, so it throws when
                // that reader has no field of that name.
                return (int)this._base.GetType()
                    .InvokeMember("_pos", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, this._base, null);
            }
        }
        public int LineNumber { get; private set; }
        public int ColumnNumber { get; private set; }
        public HasPositionTextReader(TextReader @base)
        {
            if (@base == null) throw new ArgumentNullException();
            this._base = @base;
            this.LineNumber = 1;
            this.ColumnNumber = 1;
        }
        public override void Close()
        {
            this._base.Close();
            base.Close();
        }
        public override int Peek()
        {
            return this._base.Peek();
        }
        public override int Read()
        {
            int c = this._base.Read();
            // A CR sets cr so the next character starts a new line; for CR LF the LF is that next
            // character and also matches c == '\n', so the pair counts as one line break.
            if (this.cr || c == '\n')
            {
                cr = false;
                this.LineNumber = this.LineNumber + 1;
                // Reset to 0 because the increment below brings the first character of the new
                // line to column 1.
                this.ColumnNumber = 0;
            }
            if (c == '\r') cr = true;
            this.ColumnNumber = this.ColumnNumber + 1;
            return c;
        }
    }
}
