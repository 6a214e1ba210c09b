namespace VBRUN
{
	/// <summary>
	/// Mouse pointer shapes of the Visual Basic runtime's type library, the type of the control's
	/// MousePointer property. No code here names a shape, so none is declared.
	/// </summary>
	public enum MousePointerConstants
	{
	}
}
