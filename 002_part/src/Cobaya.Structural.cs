using System;
using System.Reflection;

public partial class Cobaya {
    /// <summary>
    /// The field impar that Main adds to this object at run time, read by its name; before it is
    /// added, the read fails with MissingFieldException.
    /// </summary>
    public int impar {
        get { return (int) NativeStructural.getValue(this, "impar"); }
    }
}
