/*
 * Supplies property-grid drop-down lists: a fixed true/false choice, and key names read from the
 * data object being edited.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Mirovex.Core.Interface.Attributes;
using Mirovex.Core.Interface.HardwareData;

namespace Mirovex.Core.Interface
{
    public class BooleanTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// False keeps the list a suggestion, so a typed value outside it is still accepted.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> values = new List<string>();
            values.Add("true");
            values.Add("false");
            return new StandardValuesCollection(values);
        }
    }

    public class DataBaseKeyNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary>
        /// Without a context, or when the property carries no KeyAttribute, the list is empty.
        /// Otherwise the first KeyAttribute on the property and the edited instance are passed to
        /// DataBase.GetKeyValues, and its result becomes the list.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> keys = new List<string>();

            if (context != null)
            {
                PropertyDescriptor pd = context.PropertyDescriptor;

                KeyAttribute keyAtt = null;
                if (pd.Attributes.OfType<KeyAttribute>().Any())
                {
                    keyAtt = pd.Attributes.OfType<KeyAttribute>().First();
                }

                if (keyAtt != null)
                {
                    keys = DataBase.GetKeyValues(context.Instance,keyAtt);
                }
            }
            return new StandardValuesCollection(keys);


        }
    }
}
