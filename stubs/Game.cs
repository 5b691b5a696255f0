// Stand-in for the host game (its Il2Cpp namespaces): the local player and its singletons, the
// shops, the player's cash, the notices, and loading or leaving a save. Plain objects that do what
// their names say, so the mod's code can run outside the game.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities
{
    public static class PlayerSingleton<T> where T : Component
    {
        public static T? Instance { get; set; }
    }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public sealed class Player : MonoBehaviour
    {
        public static Player? Local { get; set; }
    }

    public sealed class PlayerMovement : MonoBehaviour
    {
        public bool CanMove { get; set; } = true;

        public void Teleport(Vector3 position, Quaternion rotation, bool resetVelocity)
        {
            transform.position = position;
            transform.rotation = rotation;
        }
    }

    /// <summary>The player's eyes: a child of the player holding the main camera.</summary>
    public sealed class PlayerCamera : MonoBehaviour
    {
        public void LookAt(Vector3 target, float duration) =>
            transform.rotation = Quaternion.LookRotation(target - transform.position, Vector3.up);
    }

    public sealed class PlayerInventory : MonoBehaviour
    {
        public bool EquippingEnabled { get; private set; } = true;
        public void SetEquippingEnabled(bool enabled) => EquippingEnabled = enabled;
    }
}

namespace Il2CppScheduleOne.Money
{
    public sealed class MoneyManager
    {
        public static MoneyManager? Instance { get; set; }
        public float cashBalance { get; private set; }
        public void ChangeCashBalance(float change) => cashBalance += change;
    }
}

namespace Il2CppScheduleOne.UI
{
    public sealed class ShopListing
    {
        public string Name = "", Description = "";
        public float Price;
        public Color IconColor;
        public Action OnBought = () => { };
    }

    public sealed class ShopInterface
    {
        public static readonly List<ShopInterface> AllShops = new();
        public string ShopName = "";
        public readonly List<ShopListing> Listings = new();

        /// <summary>Takes the price from the player's cash and hands the item over; refused when short.</summary>
        public bool Buy(ShopListing listing)
        {
            var money = Money.MoneyManager.Instance;
            if (money == null || money.cashBalance < listing.Price) return false;
            money.ChangeCashBalance(-listing.Price);
            listing.OnBought();
            return true;
        }
    }

    public static class NotificationsManager
    {
        public static readonly List<string> Shown = new();
        public static void SendNotification(string title, string subtitle, string icon)
        {
            Shown.Add($"{title}: {subtitle} [{icon}]");
            Console.WriteLine($"[notice] {title}: {subtitle} (icon {icon})");
        }
    }
}

namespace Il2CppScheduleOne
{
    using DevUtilities;
    using PlayerScripts;
    using UI;

    /// <summary>Loading and leaving a save: the player, its camera and singletons, cash and the shops.</summary>
    public static class Saves
    {
        public static void Load(float cash)
        {
            var body = new GameObject("Player");
            Player.Local = body.AddComponent<Player>();
            PlayerSingleton<PlayerMovement>.Instance = body.AddComponent<PlayerMovement>();
            PlayerSingleton<PlayerInventory>.Instance = body.AddComponent<PlayerInventory>();
            var eyes = new GameObject("Eyes");
            eyes.transform.SetParent(body.transform, false);
            eyes.transform.localPosition = new Vector3(0, 1.6f, 0);
            PlayerSingleton<PlayerCamera>.Instance = eyes.AddComponent<PlayerCamera>();
            Camera.main = eyes.AddComponent<Camera>();
            Money.MoneyManager.Instance = new Money.MoneyManager();
            Money.MoneyManager.Instance.ChangeCashBalance(cash);
            ShopInterface.AllShops.Clear();
            foreach (var n in new[] { "Dan's Hardware", "Handy Hank's Hardware", "Gas-Mart" })
                ShopInterface.AllShops.Add(new ShopInterface { ShopName = n });
        }

        public static void Leave()
        {
            if (Player.Local != null) UnityEngine.Object.Destroy(Player.Local.gameObject);
            Player.Local = null;
            Camera.main = null;
            PlayerSingleton<PlayerMovement>.Instance = null;
            PlayerSingleton<PlayerInventory>.Instance = null;
            PlayerSingleton<PlayerCamera>.Instance = null;
            Money.MoneyManager.Instance = null;
            ShopInterface.AllShops.Clear();
        }
    }
}
