/*
 * Holds an AdCurrencyType, a name and an integer value; the empty constructor leaves name empty
 * and value zero.
 */
using Dratavex.Ads;
using UnityEngine;

public class AdLibao {
  public string name = string.Empty;
  public AdCurrencyType type;
  public int value;
  public AdLibao() {
  }
  public AdLibao(AdCurrencyType _AdCurrency,string _name, int _value)
  {
    type = _AdCurrency;
    name = _name;
    value = _value;
  }
}
