/*
 * Punto.foo prints a trace by calling describeme directly and through reflection, prints test()
 * and ToString(), then returns x+ab; test returns x*y.
 */
using System;
using System.Reflection;

public class Punto {
  public  int x = -3;
  public  int y = -4;
      public int foo(int ab, Punto p) {
      	Console.WriteLine("Begin foo method");
      	describeme();
      	MethodInfo d = this.GetType().GetMethod("describeme");
      	
		d.Invoke(this, null);
      	
         Console.WriteLine(test());
         Console.WriteLine(ToString());
         // With the defaults x = -3 and ab = -78 this returns -81; p is never read.
         return x+ab;
      }

      public void describeme() {Console.WriteLine("Invoking Punto::describeme. X = " + this.x);}
      public int test() {
      	Console.WriteLine("Invoking Punto::test");
      	describeme();
      	Console.WriteLine(x);
      	Console.WriteLine(y);
         return x*y;
      }
}
