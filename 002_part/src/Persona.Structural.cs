using System;
using System.Reflection;

public partial class Persona {

	/// <summary>
	/// Runs the method added to this object's class under this method's own signature text;
	/// before one is added, the call fails with MissingMethodException.
	/// </summary>
	public int mymethod(int p, Cobaya c) {
		MethodInfo added = NativeStructural.getMethod(this, MethodBase.GetCurrentMethod().ToString());
		return (int) NativeStructural.invoke(this, added, added.GetParameters(), new object[] {p, c});
	}
}
