/*
 * Main hands the reflected Cobaya.mymethod to NativeStructural.addMethod with Persona's runtime
 * type, reads it back by signature text, and calls it reflectively and then directly on a Persona.
 * A second block gives the Cobaya instance an int field named impar the same way and reads it
 * back. An exception in the first block returns from Main, so the field block never runs.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

public partial class Persona {

	private int par=4;
    private int impar=3;

	public int Write(int p, Cobaya c) {
		Console.WriteLine((char) 97);
		int i=this.par;
		return i;
	}


public static void Main() {
        Persona p= new Persona();
        Cobaya c = new Cobaya();

        MethodInfo nm= typeof(Cobaya).GetMethod("mymethod");
        Console.WriteLine("Método: "+ nm.ToString());
        
        try {
            // Two slots match mymethod's int and Cobaya parameters; the Cobaya slot stays null.
            object[] parameters= new object[2];
            parameters[0]= -78;
      
            NativeStructural.addMethod(p.GetType(), nm);
            // The lookup key is nm.ToString(), the signature text also printed above.
            object resaux = NativeStructural.getMethod(p,nm.ToString());
           Console.WriteLine("Metodo: " + resaux);
         
            NativeStructural.invoke(p,nm, nm.GetParameters(), parameters);
            p.mymethod(3,null);
               
        }    
        catch (Exception e) {
            Console.WriteLine("Mal, error en el acceso al método nuevo.");
            return;        
        }
        
        try {
    		
    		RuntimeStructuralFieldInfo fip=new RuntimeStructuralFieldInfo("impar", typeof(int), -1);
    		NativeStructural.addField(c,fip);
    		
	    	fip=(RuntimeStructuralFieldInfo) NativeStructural.getField(c,"impar");
	    	Console.WriteLine("\n"+fip);
	        
    		//ou in dynamic
            object resaux = NativeStructural.getValue(c,"impar");
            Console.WriteLine(resaux);
            
            //or in static knowing (string-logic)
              int numimpar = c.impar;
              Console.WriteLine(numimpar);
            
        
		} catch (Exception e){
		     Console.WriteLine("Mal, error en el acceso al campo nuevo.");
		}
	}
}
