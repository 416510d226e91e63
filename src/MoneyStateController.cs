/*
 * Holds the selected money color, None until first changed. Every ChangeColor call is broadcast to
 * allMoneyColorChangedDelegate, even when the color is unchanged.
 */
using UnityEngine;
using System;

public class MoneyStateController : Singleton<MoneyStateController>
{
    public void ChangeColor(MoneyColor newColor)
    {
        this.selectedColor = newColor;
        if (this.allMoneyColorChangedDelegate != null)
        {
            this.allMoneyColorChangedDelegate(newColor);
        }
    }

    public MoneyColor CurrentColor
    {
        get
        {
            return this.selectedColor;
        }
    }

    public Action<MoneyColor> allMoneyColorChangedDelegate;
    private MoneyColor selectedColor = MoneyColor.None;
}
