using System;
using Framework.UI;

namespace PrisaDex.TorralixGroupEditor
{
	/// <summary>
	/// A model that the editor's dialogs edit. Clone gives an independent copy, so that a cancelled
	/// edit leaves the original untouched.
	/// </summary>
	public abstract class BaseModel : DialogModel, ICloneable
	{
		public abstract object Clone();
	}
}
