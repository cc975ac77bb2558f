#if UNDER_CSLA
using System;

namespace Pruebas
{
	public class CreatingThreads 
	{
		// Threads are created using the standard .NET delegate 
		// System.Threading.ThreadStart.
		public static HazNada h = new HazNada();
		private static void Main(string[] args) 
		{
			System.Threading.Thread t1 = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadProc));
			System.Threading.Thread t2 = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadProc2));
			t1.Start();
			t2.Start();

		   t1.Join();
	       t2.Join();

	        try
	        {
	            h.escribe();
	            Console.Error.WriteLine("\nMal, se debería haber borrado el método.");
	        }
	        catch (MissingMethodException)
	        {
	            Console.WriteLine("\nBien, el método ha sido borrado y por tanto no se puede invocar.");
	        }
		}

		protected static void ThreadProc() 
		{
	        try{
	            h.escribe();
	        }
	        catch(Exception e)
	        {
	            Console.WriteLine(e);
	        }
	        HazNada.fin = 1;
		}


		protected static void ThreadProc2() 
		{
	        int i = 1000;
	        while (i < 1000)
	        {
	            i++;
	        }
	        System.Reflection.MemberInfo m = typeof(HazNada).GetMethod("escribe");
	        System.Reflection.NativeStructural.removeMethod(h,m.ToString());
	        Console.WriteLine("\nHemos borrado el método escribe");
	        Console.Out.Flush();
		}
	}

	public class HazNada 
	{
	    public static int fin = 0;

	    public void escribe()
	    {
	        int numeroPuntos = 1000;
	        Console.WriteLine("Se está ejecutando el método escribe antes de borrarlo.\nDibujamos " + numeroPuntos + " puntos:");
	        for (int i = 0; i < numeroPuntos; i++)
	        {
	            Console.Write('.');
	            Console.Out.Flush();
	        }
	    }
	}
}

#endif
