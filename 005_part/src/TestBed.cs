/*
 * Uses the same field and method names as Punto with other values; test prints through describeme
 * and returns x+y, 3+4 = 7.
 */
using System;

public class TestBed {
	public String str = "HELLO";
	public int a = -23;
	public int x = 3;
	public int y = 4;

	public void describeme() {Console.WriteLine("Invoking TestBed::describeme. X = " + this.x);}
  	public int test() {
  		Console.WriteLine("Calling TestBed::test");
      	describeme();
      	return x+y;
   }
   public override string ToString() {return "Custom ToString";}
}
