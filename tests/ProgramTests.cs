/*
 * Runs each program's entry point with Console.Out and Console.Error swapped for string writers,
 * then compares the captured text with expected lines. Run puts the old writers back in a finally
 * block, so a failing Main still leaves the console as it was for the next test. Each test passes
 * a type only to reach its assembly's entry point, so any type from that program would do.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// Console capture is process-wide, so the programs must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs each program's own entry point, as its README command starts it, and checks what it prints
/// against ../shared/JOBS.md.
/// </summary>
public class ProgramTests {
    static (string[] output, string error) Run(Type programType) {
        StringWriter output = new StringWriter(), error = new StringWriter();
        TextWriter oldOutput = Console.Out, oldError = Console.Error;
        Console.SetOut(output);
        Console.SetError(error);
        try {
            MethodInfo main = programType.Assembly.EntryPoint;
            // Main may be declared with or without a string[] parameter; when it has one, it gets
            // an empty array. An exception from Main arrives wrapped in TargetInvocationException
            // and fails the test.
            main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { new string[0] });
        } finally {
            Console.SetOut(oldOutput);
            Console.SetError(oldError);
        }
        // Split keeps the empty piece after a final newline, so output "a", newline, "b", newline
        // becomes ["a", "b", ""]; this is why the expected arrays end with "".
        return (output.ToString().Split(Environment.NewLine), error.ToString());
    }

    [Fact]
    public void DynamicInheritanceKeepsItsTypeAfterSetSuper() {
        var (output, error) = Run(typeof(DynamicInheritance));
        Assert.Equal(new[] { "DynamicInheritance", "DynamicInheritance", "" }, output);
        Assert.Equal("", error);
    }

    [Fact]
    public void PersonaRunsTheCopiedMethodAndCobayaReadsItsAddedField() {
        var (output, error) = Run(typeof(Persona));
        Assert.Equal(new[] {
            "Método: Int32 mymethod(Int32, Cobaya)", "Metodo: Int32 mymethod(Int32, Cobaya)",
            "Pereda is god: 4", "Pereda is god: 4", "", "Int32 impar", "-1", "-1", "" }, output);
        Assert.Equal("", error);
    }

    [Fact]
    public void PrototypeTestPassesAllItsChecks() {
        var (output, error) = Run(typeof(Figura));
        Assert.Equal(32, output.Count(line => line.Contains("Bien")));
        Assert.DoesNotContain(output, line => line.Contains("Mal"));
        Assert.Contains("El resultado del mensaje getNumero al objeto figura es \"1\".", output);
        Assert.Contains("El resultado del mensaje getNumero al objeto circunferencia es \"2\".", output);
        Assert.Contains("El resultado del mensaje getX al objeto figura es \"-1\".", output);
        Assert.Contains("El resultado del mensaje getX al objeto circunferencia es \"-1\".", output);
        Assert.Equal(2, output.Count(line => line == "Bien, el resultado del mensaje getX coincide con el de Metodos::getX."));
        Assert.Equal("", error);
    }

    [Fact]
    public void EvolStopsAtTheCompiledReadOfTheRemovedField() {
        var (output, error) = Run(typeof(StructuralDemo));
        Assert.Equal(new[] { "1 Mal, se ha accedido a un atributo inexistente.", "" }, output);
        Assert.Equal("", error);
    }

    [Fact]
    public void PuntoFooCopiedOntoTestBedRunsAgainstTestBed() {
        var (output, error) = Run(typeof(Punto));
        // IndexOf gives -1 when the signature line is missing, and Skip(0) then compares the first
        // eight lines instead, which the assertion below rejects unless they happen to match.
        int added = Array.IndexOf(output, "Metodo: Int32 foo(Int32, Punto)");
        Assert.Equal(2, output.Count(line => line == "'NORMAL' CALL: -81"));
        Assert.Equal(new[] { "Begin foo method", "Invoking TestBed::describeme. X = 3",
            "Invoking TestBed::describeme. X = 3", "Calling TestBed::test",
            "Invoking TestBed::describeme. X = 3", "7", "Custom ToString", "'ADDED' CALL: -75" },
            output.Skip(added + 1).Take(8));
        Assert.Equal("", error);
    }

    [Fact]
    public void CreatingThreadsRemovesEscribeWhileItRuns() {
        var (output, error) = Run(typeof(Pruebas.CreatingThreads));
        Assert.Contains("Hemos borrado el método escribe", output);
        // The whole error text must be this one message with a newline before and after it, so any
        // other write to Console.Error fails the test.
        Assert.Equal(Environment.NewLine + "Mal, se debería haber borrado el método." + Environment.NewLine, error);
    }
}
