/*
 * Dialog whose displayed currency type, when set, also finds the Aspect for that type in Aspects
 * and applies it by calling Use.
 */
using System;

public class NotEnoughDialog : DialogOld
{
    public Aspect[] Aspects = null;

    private CurrencyType activeType;
    public CurrencyType DisplayedCurrencyType
    {
        get { return this.activeType; }
        set
        {
            this.activeType = value;

            Aspect type = GenericAspect<CurrencyType>.FindAspect<Aspect>(this.Aspects, value);
            type.Use();
        }
    }

    [Serializable]
    public class Aspect : GenericAspect<CurrencyType>
    {
    }
}
