/*
 * Prints an object's runtime type, passes it and the Object type to setSuper, then prints the type
 * again.
 */
using System;
using System.Runtime.CompilerServices;

public class DynamicInheritance {
    public static void Main() {
        var x = new DynamicInheritance();
        Console.WriteLine(x.GetType());
        System.Reflection.NativeStructural.setSuper(x, (new Object()).GetType());
        // Printing again after the call shows whether GetType reports a different type.
        Console.WriteLine(x.GetType());
    }
}
