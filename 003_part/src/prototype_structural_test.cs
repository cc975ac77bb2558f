/*
 * Exercises the NativeStructural API by adding, reading, writing and removing fields and methods
 * on live Figura and Circunferencia objects, and prints a Spanish success line to standard output
 * or a failure line to standard error for each expectation. Main runs four test methods, each
 * twice: once on a plain Figura and once on a Circunferencia, each time with a newly built object.
 * Expectations differ by class because Circunferencia already declares radio and getRadio while
 * Figura does not. Metodos is not a Figura; it only supplies the MethodInfo objects that get
 * attached to figures.
 */
using System;
using System.Reflection;

/// <summary>
/// Base shape whose public x and y are the fields the tests expect to be already present; ToString
/// returns a fixed label that every message prints in place of the object.
/// </summary>
public class Figura {
    public int x;
    public int y;

    public Figura(int x, int y) {
        this.x = x;
        this.y = y;
    }
    public override string ToString() {
        return "figura";
    }
    public int getX() {
        return x;
    }
    public int getY() {
        return y;
    }
}

/// <summary>
/// Adds radio and getRadio, so "radio" counts as an existing member only when the test object is a
/// Circunferencia.
/// </summary>
public class Circunferencia: Figura {
    public int radio;

    public Circunferencia(int x, int y, int radio): base(x, y) {
        this.radio = radio;
    }
    public override string ToString() {
        return "circunferencia";
    }
    public int getRadio() {
        return radio;
    }
}

/// <summary>
/// Source of the methods attached at run time. getNumero calls getX through this, so once attached
/// to a figure its result shows which getX the runtime dispatches to.
/// </summary>
public class Metodos {
    public override string ToString() {
        return "prototipo";
    }
    public int getX() {
        return -1;
    }
    public int getNumero() {
        return this.getX();
    }
}


public class TestMain {
    /// <summary>
    /// Runs four add attempts in order: new "z", "z" again, inherited "x", then "radio". The later
    /// steps rely on the first having succeeded, so any failure in that first block returns early.
    /// </summary>
    public void testAddFields(Figura figura) {
        string nombre = "z";
        RuntimeStructuralFieldInfo campo;

        Console.WriteLine("Añadimos el atributo " + nombre + " al objeto " + figura + ".");
        try {
            campo = new RuntimeStructuralFieldInfo(nombre, typeof(int), 0);
            NativeStructural.addField(figura, campo);
            // getValue returns object; the cast unboxes it, and a non-int value would throw
            // InvalidCastException, which the broad catch below reports as an add failure.
            int valor = (int)NativeStructural.getValue(figura, nombre);
            Console.Write(valor + " ");
            NativeStructural.setValue(figura, nombre, 33);
            valor = (int)NativeStructural.getValue(figura, nombre);
            Console.Write(valor);
            Console.WriteLine(" Bien, se ha añadido el atributo " + nombre + " con éxito.");
        } catch (Exception) {
            Console.Error.WriteLine("Error añadiendo un atributo " + nombre + " no existente.");
            return;
        }

        Console.WriteLine("Volvemos a añadir el atributo " + nombre + " al objeto " + figura + ".");
        try {
            campo = new RuntimeStructuralFieldInfo(nombre, typeof(int), 0);
            NativeStructural.addField(figura, campo);
            Console.Error.WriteLine("Error, se ha permitido añadir el atributo " + nombre + " ya existente.");
            return;
        } catch (FieldAccessException) {
            Console.WriteLine("Bien, no se ha permitido añadir el atributo " + nombre + " existente.");
        }

        nombre="x";
        Console.WriteLine("Intentamos añadir el atributo " + nombre + " al objeto " + figura + ".");
        try {
            campo = new RuntimeStructuralFieldInfo(nombre, typeof(int), 0);
            NativeStructural.addField(figura, campo);
            Console.Error.WriteLine("Error, se ha permitido añadir el atributo " + nombre + " ya existente.");
            return;
        } catch (FieldAccessException) {
            Console.WriteLine("Bien, no se ha permitido añadir el atributo " + nombre + " ya existente.");
        }

        nombre="radio";
        Console.WriteLine("Intentamos añadir el atributo " + nombre + " al objeto " + figura + ".");
        try {
            campo = new RuntimeStructuralFieldInfo(nombre, typeof(int), 0);
            NativeStructural.addField(figura, campo);
            // Success here is right only for a plain Figura, which lacks radio; for a
            // Circunferencia the add must be rejected.
            if (figura is Circunferencia)
                Console.Error.WriteLine("Error, se ha permitido añadir el atributo " + nombre + " ya existente.");
            else
                Console.WriteLine("Bien, se ha permitido añadir el atributo " + nombre + " ya existente.");
        } catch (FieldAccessException) {
            if (figura is Circunferencia)
                Console.WriteLine("Bien, no se ha permitido añadir el atributo " + nombre + " ya existente.");
            else {
                Console.Error.WriteLine("Error, no se ha permitido añadir el atributo " + nombre + " ya existente.");
                return;
            }
        }
    }

    /// <summary>
    /// Removal steps depend on each other: "x" is removed first and is then expected to be gone in
    /// the third step, and "z" is added outside any try, so an exception there propagates to Main.
    /// </summary>
    public void testRemoveFields(Figura figura) {
        string nombre;

        nombre = "x";
        try {
            // The outer catch takes every exception type, so a non-MissingFieldException thrown by
            // the inner getValue is also reported as a failed removal.
            NativeStructural.removeField(figura, nombre);
            Console.WriteLine("Bien, se ha borrado el atributo " + nombre + " del objeto " + figura + ".");
            try {
                NativeStructural.getValue(figura, nombre);
                Console.Error.WriteLine("Mal, se ha permitido acceder al atributo existente " + nombre + ".");
                return;
            } catch(MissingFieldException) {
                Console.WriteLine("Bien, no se ha podido acceder al atributo " + nombre + ", previamente borrado.");
            }
        } catch (Exception) {
            Console.Error.WriteLine("Mal, no se ha podido borrar el atributo existente " + nombre + ".");
            return;
        }

        nombre="z";
        RuntimeStructuralFieldInfo campo;
        campo = new RuntimeStructuralFieldInfo(nombre, typeof(int), 0);
        NativeStructural.addField(figura, campo);

        try {
            NativeStructural.removeField(figura, nombre);
            Console.WriteLine("Bien, se ha borrado el atributo " + nombre + " del objeto " + figura + ", previamente añadido.");
            try {
                NativeStructural.getValue(figura, nombre);
                Console.Error.WriteLine("Mal, se ha permitido acceder al atributo previamente añadido " + nombre + ".");
                return;
            } catch(MissingFieldException) {
                Console.WriteLine("Bien, no se ha podido acceder al atributo " + nombre + ", previamente borrado.");
            }
        } catch (MissingFieldException) {
            Console.Error.WriteLine("Mal, no se ha podido borrar el atributo existente " + nombre + ".");
            return;
        }

        // Second removal of "x" on the same object; after the first step it must raise
        // MissingFieldException.
        nombre="x";
        try {
            NativeStructural.removeField(figura, nombre);
            Console.Error.WriteLine("Mal, se ha podido borrar el atributo inexistente " + nombre + " del objeto " + figura + ".");
            return;
        } catch (MissingFieldException) {
            Console.WriteLine("Bien, no se ha podido eliminar el atributo " + nombre + ", previamente borrado.");
        }

        nombre="radio";
        try {
            // Expected to succeed only on a Circunferencia; on a Figura, which never had radio,
            // MissingFieldException is the passing case.
            NativeStructural.removeField(figura, nombre);
            if (figura is Circunferencia)
                Console.WriteLine("Bien, se ha permitido borrar el atributo " + nombre + " de un objeto " + figura + ".");
            else {
                Console.Error.WriteLine("Mal, se ha permitido borrar el atributo " + nombre + " de un objeto " + figura + ".");
                return;
            }
        } catch(MissingFieldException) {
            if (figura is Circunferencia) {
                Console.Error.WriteLine("Mal, no se ha permitido borrar el atributo " + nombre + " de un objeto " + figura + ".");
                return;
            }
            Console.WriteLine("Bien, no se ha permitido borrar el atributo " + nombre + " de un objeto " + figura + ".");
        }
    }

    /// <summary>
    /// Attaches Metodos.getNumero and expects it to return the figure's own x, because its
    /// this.getX() call should reach the figure's getX. Example: Figura(1, 0) must give 1, and
    /// Circunferencia(2, 0, 0) must give 2.
    /// </summary>
    public void testAddMethods(Figura figura) {
        string nombre = "getNumero";
        MethodInfo metodo;
        int resultado;
        bool igual;

        Console.WriteLine("Añadimos el metodo " + nombre + " al objeto " + figura + ".");
        metodo = typeof(Metodos).GetMethod(nombre);
        NativeStructural.addMethod(figura, metodo);

        resultado = (int)NativeStructural.invoke(figura, metodo, metodo.GetParameters(), null);
        Console.WriteLine("El resultado del mensaje " + nombre + " al objeto " + figura + " es \"" + resultado + "\".");
        // figura.getX() is a direct compiled call, not routed through NativeStructural, so it
        // gives the field value to compare against.
        igual = (resultado == figura.getX());

        if (!igual) {
            Console.Error.WriteLine("Mal, el valor de " + nombre + " no coincide con el de getX.");
        } else {
            Console.WriteLine("Bien, el resultado del mensaje " + nombre + " coincide con el de getX.");

            // The getX step runs only when getNumero matched; it then attaches Metodos.getX and
            // expects the runtime invoke to return -1 rather than the figure's x.
            nombre = "getX";
            Console.WriteLine("Añadimos el metodo " + nombre + " al objeto " + figura + ".");
            metodo = typeof(Metodos).GetMethod(nombre);
            NativeStructural.addMethod(figura, metodo);

            resultado = (int)NativeStructural.invoke(figura, metodo, metodo.GetParameters(), null);
            Console.WriteLine("El resultado del mensaje " + nombre + " al objeto " + figura + " es \"" + resultado + "\".");

            Metodos m = new Metodos();
            // Compares a fresh Metodos instance's getX (-1) with resultado from the runtime invoke.
            igual = (m.getX() == resultado);
            if (!igual)
                Console.Error.WriteLine("Mal, el valor de " + nombre + " no coincide con el de Metodos::" + nombre + ".");
            else
                Console.WriteLine("Bien, el resultado del mensaje " + nombre + " coincide con el de Metodos::" + nombre + ".");
        }
    }

    /// <summary>
    /// Adds getNumero, removes it, checks that invoking it fails, removes it again expecting
    /// failure, then tries to remove getRadio. Only getNumero's addition is outside a try, so an
    /// error there propagates to Main.
    /// </summary>
    public void testRemoveMethods(Figura figura) {
        string nombre;
        MethodInfo metodo;

        nombre = "getNumero";
        metodo = typeof(Metodos).GetMethod(nombre);
        NativeStructural.addMethod(figura, metodo);

        try {
            // Methods are removed by their MethodInfo.ToString() text, such as "Int32
            // getNumero()", rather than by plain name.
            NativeStructural.removeMethod(figura, metodo.ToString());
            Console.WriteLine("Bien, se ha borrado el método " + nombre + " del objeto " + figura + ".");
            try {
                NativeStructural.invoke(figura, metodo, metodo.GetParameters(), null);
                Console.Error.WriteLine("Mal, se ha permitido invocar al método " + nombre + " previamente borrado.");
                return;
            } catch(MissingMethodException) {
                Console.WriteLine("Bien, no se ha permitido invocar al metodo " + nombre + ", previamente borrado.");
            }
        } catch (MissingMethodException) {
            Console.Error.WriteLine("Mal, no se ha podido borrar el metodo " + nombre + " existente.");
            return;
        }

        try {
            NativeStructural.removeMethod(figura, metodo.ToString());
            Console.Error.WriteLine("Mal, se ha podido borrar el metodo inexistente " + nombre + " del objeto " + figura + ".");
            return;
        } catch (MissingMethodException) {
            Console.WriteLine("Bien, no se ha podido eliminar el metodo " + nombre + ", previamente borrado.");
        }

        nombre = "getRadio";
        // The MethodInfo comes from Circunferencia, so a Circunferencia must accept the removal
        // and a plain Figura must reject it with MissingMethodException.
        metodo = typeof(Circunferencia).GetMethod(nombre);
        try {
            NativeStructural.removeMethod(figura, metodo.ToString());
            if (figura is Circunferencia)
                Console.WriteLine("Bien, se ha permitido borrar el metodo " + nombre + " de un objeto " + figura + ".");
            else {
                Console.Error.WriteLine("Mal, se ha permitido borrar el metodo " + nombre + " de un objeto " + figura + ".");
                return;
            }
        } catch(MissingMethodException) {
            if (figura is Circunferencia) {
                Console.Error.WriteLine("Mal, no se ha permitido borrar el metodo " + nombre + " de un objeto " + figura + ".");
                return;
            }
            Console.WriteLine("Bien, no se ha permitido borrar el metodo " + nombre + " de un objeto " + figura + ".");
        }
    }

    /// <summary>
    /// Each test gets a fresh object. The method tests use x values 1 and 2, which differ from each
    /// other and from Metodos.getX's -1, so a wrong dispatch shows up as a mismatch.
    /// </summary>
    public static void Main() {
        TestMain test;
        test = new TestMain();
        test.testAddFields(new Figura(0, 0));
        test.testAddFields(new Circunferencia(0, 0, 0));

        Console.WriteLine();
        test.testRemoveFields(new Figura(0, 0));
        test.testRemoveFields(new Circunferencia(0, 0, 0));

        Console.WriteLine();
        test.testAddMethods(new Figura(1, 0));
        test.testAddMethods(new Circunferencia(2, 0, 0));

        Console.WriteLine();
        test.testRemoveMethods(new Figura(1, 0));
        test.testRemoveMethods(new Circunferencia(2, 0, 0));
    }
}
