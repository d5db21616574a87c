/*
 * Holds the Weight that AdsRandomHelper adds one to before ranking.
 */
using System.Security.Cryptography;

public class AdsRandomObject
{
    public int Weight
    {
        get;set;
    }
}
