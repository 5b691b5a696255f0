using System;
using System.Collections.Generic;
using UnityEngine;

namespace WS_HP.WoodKit;

/// <summary>What a mod hands the kit: its price setting, its use handlers and when it is busy.</summary>
public static class Kit
{
    /// <summary>Read when items are listed, so a changed setting applies on the next listing.</summary>
    public static Func<float> PriceMultiplier = () => 1f;

    /// <summary>Handles the player looking at a placed item; true when it has something to say in hint.</summary>
    public delegate bool UseHandler(Placement.Placed placed, RaycastHit hit, out string hint);

    /// <summary>Use handlers keyed by item id.</summary>
    public static readonly Dictionary<string, UseHandler> Use = new();

    /// <summary>While true the kit offers no use, so a running game isn't interrupted.</summary>
    public static Func<bool> Busy = () => false;
}

public enum PlaceKind { Ground }

/// <summary>An item a mod sells: what it costs and how it is placed and built.</summary>
public sealed class ItemSpec
{
    public string Id = "", Name = "", Description = "";
    public float Price;
    public PlaceKind Kind;
    public int StackLimit = 1;
    /// <summary>Placement turns the item in steps of this many degrees.</summary>
    public float RotateStep = 15f;
    public Color IconColor;
    public Func<GameObject> BuildModel = () => new GameObject();
}

/// <summary>The items for sale, listed at the hardware stores when a save loads.</summary>
public static class Catalog
{
    internal static readonly Dictionary<string, ItemSpec> Items = new();

    public static void Add(ItemSpec spec) => Items[spec.Id] = spec;

    /// <summary>Lists every item in each hardware store at its price times the multiplier.</summary>
    internal static void List()
    {
        var multiplier = Kit.PriceMultiplier();
        foreach (var shop in Il2CppScheduleOne.UI.ShopInterface.AllShops)
        {
            if (!shop.ShopName.Contains("Hardware")) continue;
            foreach (var spec in Items.Values)
                shop.Listings.Add(new Il2CppScheduleOne.UI.ShopListing
                {
                    Name = spec.Name, Description = spec.Description, IconColor = spec.IconColor,
                    Price = spec.Price * multiplier, OnBought = () => Placement.Carry(spec),
                });
        }
    }
}
