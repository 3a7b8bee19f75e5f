/*
 * Defines the table of falling shapes and a parallel table of colour pairs, both built once in the
 * static constructor and exposed as public static ArrayLists. Each shape is an ArrayList of rows,
 * and each row is an int[] of column offsets. A consumer picks a shape index, walks its rows in
 * stored or reversed order, and wraps each offset plus a shift into the column count. The colour
 * table is indexed by the same shape index, so both lists must keep the same length and order,
 * which is twelve entries each here.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The static constructor runs before the first access to either field, so readers never see them
/// unassigned.
/// </summary>
public class FallingPatterns {
    
    public static ArrayList fallingPatterns;
    public static ArrayList colorPatterns;

    static FallingPatterns(){
        ArrayList allPattern = new ArrayList();

        ArrayList single = new ArrayList();
        single.Add(new int[] { 0 }); 
        allPattern.Add(single);

        ArrayList J2 = new ArrayList();
        J2.Add(new int[] { 0 });
        J2.Add(new int[] { 0 });
        allPattern.Add(J2);

        ArrayList I2 = new ArrayList();
        I2.Add(new int[] { 0 }); 
        I2.Add(new int[] { 0 }); 
        I2.Add(new int[] { 0 });
        allPattern.Add(I2);

        ArrayList T2 = new ArrayList();
        T2.Add(new int[] { 0 });
        T2.Add(new int[] { 0 });
        T2.Add(new int[] { 0 });
        T2.Add(new int[] { 0 });
        allPattern.Add(T2);

        // Two offsets in one row make a side-by-side pair: with a shift of 3 wrapped into four
        // columns, as the menu does, {0,1} lands on columns 3 and 0.
        ArrayList O = new ArrayList();
        O.Add(new int[] { 0, 1 }); 
        allPattern.Add(O);

        ArrayList J3 = new ArrayList();
        J3.Add(new int[] { 0, 1 });
        J3.Add(new int[] { 0, 1 });
        allPattern.Add(J3);

        ArrayList L3 = new ArrayList();
        L3.Add(new int[] { 0, 1 });
        L3.Add(new int[] { 0 }); 
        allPattern.Add(L3);

        ArrayList S = new ArrayList();
        S.Add(new int[] { 0, 1, 2 });
        allPattern.Add(S);

        // Rows are placed in list order, each one pieceHeight step further than the last: with
        // shift 3 over four columns, row {0,1,2} fills columns 3, 0 and 1, and row {1} then sits
        // on column 0.
        ArrayList Z = new ArrayList();
        Z.Add(new int[] { 0, 1, 2 });
        Z.Add(new int[] { 1 });
        allPattern.Add(Z);

        ArrayList T = new ArrayList();
        T.Add(new int[] { 0 });
        T.Add(new int[] { 0, 1 });
        T.Add(new int[] { 1 });
        allPattern.Add(T);

        ArrayList J = new ArrayList();
        J.Add(new int[] { 0 });
        J.Add(new int[] { 0 });
        J.Add(new int[] { 0, 1 }); 
        allPattern.Add(J);

        ArrayList L = new ArrayList();
        L.Add(new int[] { 0 }); 
        L.Add(new int[] { 0, 1 }); 
        L.Add(new int[] { 0 });
        allPattern.Add(L);

        fallingPatterns = allPattern;

        // Each entry holds two colours: the consumer uses element 0 for the stored row order and
        // element 1 when the shape is reversed, so a pair of equal values looks the same either
        // way.
        ArrayList allColors = new ArrayList();
        
        allColors.Add(new Color[]{ColorUtils.ToColor(0x27B0FF),ColorUtils.ToColor(0x27B0FF)});
        allColors.Add(new Color[]{ColorUtils.ToColor(0x4CD4FE),ColorUtils.ToColor(0x4CD4FE)});
        allColors.Add(new Color[]{ColorUtils.ToColor(0x17FF91),ColorUtils.ToColor(0x17FF91)});
        allColors.Add(new Color[]{ColorUtils.ToColor(0x00FFBD),ColorUtils.ToColor(0x00FFBD)});
        allColors.Add(new Color[]{ColorUtils.ToColor(0xA7FF8F),ColorUtils.ToColor(0xA7FF8F)});
        allColors.Add(new Color[]{ColorUtils.ToColor(0x95FF5D),ColorUtils.ToColor(0x95FF5D)});
        allColors.Add(new Color[]{ColorUtils.ToColor(0xC9FE54),ColorUtils.ToColor(0xC9FE54)});
        allColors.Add(new Color[]{ColorUtils.ToColor(0xFFC08D),ColorUtils.ToColor(0xFFC08D)});
        allColors.Add(new Color[]{ColorUtils.ToColor(0xFF7257),ColorUtils.ToColor(0xFF70C2)});
        allColors.Add(new Color[]{ColorUtils.ToColor(0xFF1727),ColorUtils.ToColor(0xFF57E0)});
        allColors.Add(new Color[]{ColorUtils.ToColor(0xFA004E),ColorUtils.ToColor(0xD70068)});
        allColors.Add(new Color[]{ColorUtils.ToColor(0xFF1B5C),ColorUtils.ToColor(0xFF1B5C)});

        colorPatterns = allColors;
    }
         
}
