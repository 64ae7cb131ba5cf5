/*
 * Carries two progress values, a transferred amount and a total, as event data; both are boxed as
 * ValueType, so any numeric type fits and handlers must unbox to whatever type the raiser passed.
 */
using System;

namespace Syrarel.Mobile.MTPFileManager
{
    public class MTPCopyStatusEventArgs : EventArgs
    {
        private ValueType _transfered;
        private ValueType _total;

        public MTPCopyStatusEventArgs(ValueType transfered, ValueType total)
        {
            _transfered = transfered;
            _total = total;
        }

        public ValueType Transfered
        {
            get { return _transfered; }
            set { _transfered = value; }
        }

        public ValueType Total
        {
            get { return _total; }
            set { _total = value; }
        }
    }
}
