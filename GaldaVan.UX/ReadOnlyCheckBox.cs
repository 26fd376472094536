/*
 * Checkbox that ignores user clicks while ReadOnly is true.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
namespace GaldaVan.UX
{
	public class ReadOnlyCheckBox : CheckBox
	{
		bool readOnly;
		protected override void OnClick(EventArgs e)
		{
			// Skipping the base handler stops the click from toggling the check state.
			if (!this.ReadOnly) { base.OnClick(e); }
		}
		public bool ReadOnly
		{
			get { return readOnly; }
			set { readOnly = value; }
		}
		public ReadOnlyCheckBox() : base()
		{
		}
	}
}
