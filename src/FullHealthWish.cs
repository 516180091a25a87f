/*
 * Defines a wish that is fulfilled once the human's health is nearly full; it builds on the shared
 * Wish base and its Serializable counterpart for saving and restoring.
 */
using UnityEngine;

public class FullHealthWish : Wish
{
    [System.Serializable]
    public class Serializable : Wish.Serializable
    {
        public Serializable(FullHealthWish wish) : base(wish)
        {
        }
    }

    public FullHealthWish(int satisfactionPoints, HumanAI human) : base(satisfactionPoints, human)
    {
    }

    public FullHealthWish(Serializable serial, HumanAI human) : base(serial, human)
    {
    }

    public override string GetWishText()
    {
        return Localization.GetText("getBackToFullHealth");
    }

    public override void CheckFulfillmentContinuously()
    {
        // Health counts as full above 99 percent of the maximum; the flag is only ever set here,
        // never cleared.
        if (human.health / human.maxHealth > 0.99f)
            fulfilled = true;
    }

    public override Sprite GetIcon()
    {
        return Resources.Load<Sprite>("Sprites/fullHealth");
    }

    protected override bool EqualsImpl(Wish otherWish)
    {
        // Any two full-health wishes count as equal, whatever their satisfaction points.
        return otherWish is FullHealthWish;
    }

    public override Wish.Serializable GetSerializable()
    {
        return new Serializable(this);
    }
}
