/*
 * Calls Punto.foo normally, passes its MethodInfo with TestBed's type to NativeStructural, then
 * fetches and invokes it on a TestBed.
 */
using System;
using System.Reflection;

public class TestMain {
	
	public static void Main (String[] args) {

		TestBed tb = new TestBed();
		Punto p = new Punto();

		MethodInfo m = typeof(Punto).GetMethod("foo");

		Object[] o;
		Object y;

		o = new object[2];
		// o[1] stays null, matching the null Punto argument of the normal calls.
		o[0] = -78;

		try {
			NativeStructural.addMethod(tb.GetType(), m);
			Console.WriteLine("'NORMAL' CALL: " + p.foo(-78, null) + "\n");
			y = NativeStructural.getMethod(tb, m.ToString());
			Console.WriteLine("Metodo: " + y);
			Console.WriteLine("'ADDED' CALL: " +  NativeStructural.invoke(tb, m, m.GetParameters(), o));
		} catch (Exception e) {
			Console.WriteLine("EXCEPTION:\n " + e);
		}
		Console.WriteLine("'NORMAL' CALL: " + p.foo(-78, null) + "\n");
	}
}
