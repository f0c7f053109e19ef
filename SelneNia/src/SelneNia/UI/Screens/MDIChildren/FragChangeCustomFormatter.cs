/*
 * Turns boxed double fragmentation-change values into percentage text, acting as its own format
 * provider.
 */
using System;

namespace SelneNia.UI.Screens.MDIChildren {
	class FragChangeCustomFormatter : System.IFormatProvider, System.ICustomFormatter {
		#region IFormatProvider Members

		public object GetFormat(Type type) {
		    return this;
		}

		#endregion

		#region ICustomFormatter Members

		public string Format(string format, object arg, IFormatProvider formatProvider) {
			string strValue;
			double argValue = (double)arg;
		    if (argValue == -999) {
		        strValue = "n/a";
		    } else {
		        // Sections apply to positive, negative and zero values, so 12.34 gives "12.3%" and
		        // 0 gives "0%".
		        strValue = argValue.ToString("0.#;-0.#;0") + "%";
		    }
            return strValue;
		}

		#endregion
	}
}
