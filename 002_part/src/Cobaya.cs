/*
 * Prints a labelled line with the field par, then returns par, 4.
 */
using System;

public partial class Cobaya {
    private int par=4;

    public int mymethod(int p, Cobaya c) {
        Console.WriteLine("Pereda is god: " + this.par);
        int i=this.par;
        return i;
    }
}
