/*
 * Holds a PartyEvent reference set through SetPartyEvent.
 */
using System;

[Serializable]
public class PartyModule : Module
{
    internal PartyEvent partyEvent;

    public void SetPartyEvent(PartyEvent partyEvent)
    {
        this.partyEvent = partyEvent;
    }
}
