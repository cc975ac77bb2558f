/*
 * Exercises runtime structural changes to BaseRecord through NativeStructural and prints a console
 * message when a step does not behave as expected. Main first removes Number and Reset from
 * BaseRecord. It then checks through a StructuralDemo instance and a BaseRecord instance that
 * using them throws the missing-member exceptions. After that it adds fields Number and c and
 * methods taken from Metodos, and uses each one on both instances. A failed check prints a message
 * and ends Main early, so each step runs only if all earlier ones passed.
 */
using System;
using System.Reflection;

/// <summary>
/// Supplies the method bodies whose MethodInfo objects Main adds to BaseRecord. Main never creates
/// a Metodos instance.
/// </summary>
public class Metodos {
    public void EmptyMethodOne() {}
    public void EmptyMethodTwo() {}
    public override string ToString() {
        return "hola mundo";
    }
}

public class BaseRecord {
    public int Number;
    public void Reset() {}
}
public class StructuralDemo : BaseRecord {
    public int Score;
    public void Noop() {}

    /// <summary>
    /// The two empty overloads are picked at compile time by the argument's static type. b binds to
    /// this one and a binds to the BaseRecord one.
    /// </summary>
    public static void mostrar(StructuralDemo b) {

    }

    public static void mostrar(BaseRecord a) {

    }

    public static void Main(string[] args) {
        StructuralDemo b = new StructuralDemo();
        BaseRecord a = new BaseRecord();

        b.Number = 1;
        b.Score = 2;

        mostrar(b);

        a.Number = 1;
        mostrar(a);

        // The checks below expect this removal to affect instances of the derived StructuralDemo
        // as well as BaseRecord.
        System.Reflection.NativeStructural.removeField(typeof(BaseRecord), "Number");

        MethodInfo m = typeof(BaseRecord).GetMethod("Reset");
        // MethodInfo.ToString gives the signature text, such as "Void Reset()", and that string is
        // what is passed to identify the method to remove.
        NativeStructural.removeMethod(typeof(BaseRecord), m.ToString());

        // Only the exception type named in the catch counts as success. Reaching the next line
        // means the removed member was still usable, and any other exception type escapes Main.
        try{
            Console.Write(b.Number);
            Console.WriteLine(" Mal, se ha accedido a un atributo inexistente.");
            return;
        } catch(MissingFieldException e){ }

        try {
            b.Reset();
            Console.WriteLine(" Mal, se ha invocado a un método inexistente.");
            return;
        } catch(MissingMethodException e)  { }

        Console.WriteLine();

        try{
            Console.Write(a.Number);
            Console.WriteLine(" Mal, se ha accedido a un atributo inexistente.");
            return;
        } catch(MissingFieldException e){ }

        try {
            a.Reset();
            Console.WriteLine(" Mal, se ha invocado a un método inexistente.");
            return;
        } catch(MissingMethodException e)  { }

        //(Evolución) Añadir el campo Number al tipo BaseRecord
        try {
            RuntimeStructuralFieldInfo new_Number = new RuntimeStructuralFieldInfo("Number", typeof(int), 0);
            NativeStructural.addField(typeof(BaseRecord), new_Number); //Se añade campo en tiempo de ejecución de forma estructural
            // The only check is reading Number from both instances. If the field is missing, the
            // read throws and the catch below reports it.
            int numberA = a.Number;
            int numberB = b.Number;
        } catch (Exception e){
            Console.WriteLine(" Mal, no se ha añadido el atributo correctamente.");
            return; //Salimos
        }

        //(Evolución) Añadir campo c a tipo BaseRecord
        try {
            RuntimeStructuralFieldInfo new_c = new RuntimeStructuralFieldInfo("c", typeof(double), 0.0);
            NativeStructural.addField(typeof(BaseRecord), new_c);

            // a and b get different values, and each is read back through getValue. A failed cast
            // to double also ends up in the catch.
            NativeStructural.setValue(a, "c", 2.3);
            double cA = (double) NativeStructural.getValue(a, "c");

            NativeStructural.setValue(b, "c", 3.2);
            cA = (double) NativeStructural.getValue(b, "c");
        } catch (Exception e){
            Console.WriteLine(" Mal, no se ha añadido el atributo correctamente.");
            return; //Salimos
        }

        //(Evolución) Añadir el método EmptyMethodOne al tipo BaseRecord
        try{
            MethodInfo m_EmptyMethodOne = typeof(Metodos).GetMethod("EmptyMethodOne");
            NativeStructural.addMethod(typeof(BaseRecord), m_EmptyMethodOne); //Se añade método en tiempo de ejecución de forma estructural

            // The MethodInfo still comes from Metodos, but it is invoked with BaseRecord and
            // StructuralDemo targets, its own parameter list and null.
            NativeStructural.invoke(a, m_EmptyMethodOne, m_EmptyMethodOne.GetParameters(), null);
            NativeStructural.invoke(b, m_EmptyMethodOne, m_EmptyMethodOne.GetParameters(), null);
        } catch (Exception e){
            Console.WriteLine("Mal, no se ha añadido el método correctamente.");
            return; //Salimos
        }

        //(Evolución) Añadir el método EmptyMethodTwo al tipo BaseRecord
        try{
            MethodInfo m_EmptyMethodTwo = typeof(Metodos).GetMethod("EmptyMethodTwo");
            NativeStructural.addMethod(typeof(BaseRecord), m_EmptyMethodTwo); //Se añade método en tiempo de ejecución de forma estructural

            NativeStructural.invoke(a, m_EmptyMethodTwo, m_EmptyMethodTwo.GetParameters(), null);
            NativeStructural.invoke(b, m_EmptyMethodTwo, m_EmptyMethodTwo.GetParameters(), null);
        } catch (Exception e){
            Console.WriteLine("Mal, no se ha añadido el método correctamente.");
            return; //Salimos
        }

        //(Evolución) Añadir el método ToString al tipo BaseRecord
        try{
            // Metodos declares its own ToString override, so GetMethod returns that override
            // rather than the one from object.
            MethodInfo m_ToString = typeof(Metodos).GetMethod("ToString");
            NativeStructural.addMethod(typeof(BaseRecord), m_ToString); //Se añade método en tiempo de ejecución de forma estructural
        } catch (Exception e){
            Console.WriteLine("Mal, no se ha añadido el método correctamente.");
            Console.Error.WriteLine(e);
        }

    }
}
