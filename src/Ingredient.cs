/*
 * Pairs an item with a count, serializable so it can be edited in the inspector.
 */
using System;

[System.Serializable]
public class Ingredient
{
    public Item item;
    public int amount;
}
