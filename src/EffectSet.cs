/*
 * Keeps a human's active effects in an ordered list that starts with one Healthy HealthEffect. A
 * new effect is merged into an equivalent one, placed right after the effect a RemovalEffect
 * targets, or appended, and then the Healthy marker is dropped. Healthy is added back when a
 * removal leaves the list empty or, for removal by type, without any HealthEffect. While Update
 * walks the list, changes requested by the effects themselves are queued and applied afterwards,
 * removals first. GetInteractions and Interact consult the effects in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class EffectSet
{
    /// <summary>
    /// These queues are filled by AddEffect and RemoveEffect(Effect) while isUpdating is set, and
    /// Update drains them after its loop.
    /// </summary>
    private List<Effect> effectsToAdd = new List<Effect>();

    private List<Effect> effectsToRemove = new List<Effect>();

    /// <summary>
    /// Set only inside Update's loop, where changing the list would break the foreach enumerator,
    /// so changes made during the loop are deferred.
    /// </summary>
    private bool isUpdating;

    public EffectSet()
    {
        effects = new List<Effect>();
        effects.Add( new HealthEffect( Effect.Type.Healthy ) );
    }
    public List<Effect> effects
    {
        get; private set;
    }

    public void AddEffect( Effect effect, HumanAI human )
    {
        if( isUpdating )
        {
            effectsToAdd.Add( effect );
            return;
        }

        // The existing effect decides equivalence. For a TimedEffect, a hurt and a broken version
        // of the same limb count as equivalent, so AddEquivalent handles the upgrade.
        var equivalentEffect = effects.Find( x => x.IsEquivalent( effect ) );
        if( equivalentEffect != null )
        {
            equivalentEffect.AddEquivalent( effect, human );
        }
        else if( effect is RemovalEffect )
        {
            var removalTypes = ( effect as RemovalEffect ).GetRemovalTypes();
            // If no current effect has one of the removal types, nothing matches and the removal
            // effect is not stored, though Start below still runs on it.
            for( int i = 0; i < effects.Count; i++ )
            {
                if( removalTypes.Contains( effects[i].type ) )
                {
                    // insert it directly after the corresponding effect
                    effects.Insert( i + 1, effect );
                    break;
                }
            }
        }
        else
        {
            effects.Add( effect );
        }

        //remove the healthy effect
        if( !( effect is HealthEffect ) || ( effect as HealthEffect ).type != Effect.Type.Healthy )
        {
            // Any effect other than Healthy itself displaces the Healthy marker. If none is
            // present, Find returns null and RemoveEffect ignores it.
            RemoveEffect( effects.Find( x => ( x is HealthEffect ) && ( x as HealthEffect ).type == Effect.Type.Healthy ), human );
        }
        // Start runs on every add that is not deferred, including when the effect was merged into
        // an equivalent or not inserted.
        effect.Start( human );
    }

    public void RemoveEffect( Effect effect, HumanAI human )
    {
        if( effect == null )
        {
            return;
        }

        if( isUpdating )
        {
            effectsToRemove.Add( effect );
            return;
        }

        effects.Remove( effect );
        // Removal effects that target the removed effect's type go with it, even if another effect
        // of that type is still listed.
        effects.RemoveAll( x => x is RemovalEffect && ( x as RemovalEffect ).GetRemovalTypes().Contains( effect.type ) );

        // Here only an empty list brings Healthy back. The type overload checks for any
        // HealthEffect instead.
        if( effects.Count() == 0 )
        {
            AddEffect( new HealthEffect( Effect.Type.Healthy ), human );
        }
    }

    public void RemoveEffect( Effect.Type type, HumanAI human )
    {
        if( isUpdating )
        {
            // Unlike the Effect overload, removal by type is not queued during Update.
            throw new NotImplementedException( "dynamic effect removal not implemented" );
        }

        effects.RemoveAll( x => x.type == type );
        effects.RemoveAll( x => x is RemovalEffect && ( x as RemovalEffect ).GetRemovalTypes().Contains( type ) );
        if( !effects.Any( x => x is HealthEffect ) )
        {
            AddEffect( new HealthEffect( Effect.Type.Healthy ), human );
        }
    }

    public bool HasEffect( Effect.Type type )
    {
        foreach( var e in effects )
        {
            if( e.type == type )
            {
                return true;
            }
        }
        return false;
    }

    public List<InteractionRestricted> GetInteractions( HumanAI actor, bool issuedByAI, bool objectInteraction, HumanAI parentHuman )
    {
        var result = new List<InteractionRestricted>();
        foreach( var effect in effects )
        {
            result.AddRange( effect.GetInteractions( actor, issuedByAI, objectInteraction, parentHuman ) );
        }
        return result;
    }

    public bool Interact( Interaction interaction, HumanAI human, HumanAI actor )
    {
        // Iterates over a copy because an effect's Interact may add or remove effects in this set.
        // The first effect that returns true ends the search.
        foreach( var effect in effects.ToList() )
        {
            if( effect.Interact( interaction, human, actor ) )
            {
                return true;
            }
        }

        return false;
    }

    public void Update( HumanAI human )
    {
        isUpdating = true;
        foreach( var effect in effects )
        {
            effect.Update( this, human );
        }
        isUpdating = false;

        // Queued removals run before queued additions, and isUpdating is already cleared, so both
        // take the normal path.
        foreach( var effect in effectsToRemove )
        {
            RemoveEffect( effect, human );
        }
        effectsToRemove.Clear();

        foreach( var effect in effectsToAdd )
        {
            AddEffect( effect, human );
        }
        effectsToAdd.Clear();
    }

    public bool HasDeadlyEffect()
    {
        return effects.Any( x => x.IsHealthRelevant() && x.GetHealthPerSec() < 0 );
    }
}
