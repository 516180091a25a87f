/*
 * Moves a human across an off-mesh link by taking over its position in two timed phases: 0.4 s
 * toward the link start, then 0.4 s to the end point while turning toward the link direction. The
 * constructor takes control of the human and snaps the end onto the NavMesh;
 * UpdatePositionController advances the phases; completion, by finishing, timing out, losing the
 * link or early release, happens once and hands the agent back to
 * HumanNavigation.CompleteOffMeshLink.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class OffMeshLinkTraverser : HumanPositionController
{
    public bool isTraversing { get; private set; }
    private OffMeshLink offMeshLink;
    private Vector3 destination;

    private Vector3 startPos;
    private Vector3 offMeshStartPos; // start position of off mesh link, next to source platform, used for computing link direction
    private Quaternion startRot;
    private Vector3 endPos; // position after OffMeshLink exit
    private Quaternion endRot;
    private Vector3 finalDirection; // for agent direction after completing the offmeshlink
    private Vector3 readyPosition;
    private HumanAI human;
    private float startTime;
    private bool isGettingReady;

    public OffMeshLinkTraverser(OffMeshLink offMeshLink, Vector3 destination, NavMeshAgent agent, HumanNavigation humanNav, HumanAI human)
    {
        this.offMeshLink = offMeshLink;
        this.destination = destination;
        this.human = human;

        if (! agent.enabled)
        {
            MonoBehaviour.print("navMeshAgent not enabled 1!");
        }

        human.SetIsPositionControlledBy(this, false);

        startTime = Time.time;
        startPos = human.GetPosition();
        startRot = human.GetRotation();

        if (! agent.enabled)
        {
            MonoBehaviour.print("navMeshAgent not enabled 2!");
        }

        endPos = agent.currentOffMeshLinkData.endPos;
        offMeshStartPos = agent.currentOffMeshLinkData.startPos;
        finalDirection = endPos - offMeshStartPos;

        // The first phase stops 70% of the way to the link start: from (0,0,0) toward a link start
        // at (10,0,0) the ready point is (7,0,0).
        readyPosition = (offMeshStartPos - startPos) * 0.7f + startPos;
        isGettingReady = true;

        // Snap endPos onto the NavMesh
        NavMesh.SamplePosition(endPos, out NavMeshHit navMeshHit, 0.5f, agent.areaMask);
        // Without NavMesh at the link end the traversal is abandoned before it starts; control is
        // returned and the link completed before throwing.
        if (!navMeshHit.hit)
        {
            // Set before completing because CompleteOffMeshLink returns at once while not
            // traversing.
            isTraversing = true;
            CompleteOffMeshLink();
            throw new Exception("OffMeshLink target has no NavMesh! (" + human.GetFullName() + ")");
        }
        endPos = navMeshHit.position;
        endRot = Quaternion.LookRotation(finalDirection);

        isTraversing = true;
    }

    public bool ControlsRotation()
    {
        return true;
    }

    public InteractableHolder GetInteractableHolder()
    {
        return human;
    }

    public bool IsInteractionPossibleDuringControl(Interaction interaction, HumanAI human)
    {
        return false;
    }

    public void LeftControl(HumanAI human)
    {
        
    }

    public void UpdatePositionController()
    {
        if (offMeshLink == null) {
            CompleteOffMeshLink(true);
            return;
        }

        // startTime is reset between phases, so the 3 s cap counts from the start of the current
        // phase.
        if (Time.time - startTime > 3)
        {
            // Traversal taking too long, abort completely
            CompleteOffMeshLink(true);
            return;
        }

        // Fraction of the 0.4 s phase elapsed; 0.2 s in gives 0.5.
        float lerp = (Time.time - startTime) / 0.4f;

        if (isGettingReady)
        {
            // Lerp to off mesh link start platform
            if (lerp > 1f)
            {
                // The second phase starts from the current rotation and a fresh clock; the human
                // does not move on this frame.
                startTime = Time.time;
                startRot = human.GetRotation();
                isGettingReady = false;
                return;
            }
            else
            {
                human.SetPosition(Vector3.Lerp(startPos, readyPosition, lerp));
                return;
            }
        }

        if (lerp > 1f)
        {
            CompleteOffMeshLink(true);
            return;
        }

        human.SetPosition(Vector3.Lerp(readyPosition, endPos, lerp));
        // Position runs from the ready point, not the link start, to the snapped end; rotation
        // runs from the second phase's start rotation to the link direction.
        human.SetRotation(Quaternion.Lerp(startRot, endRot, lerp));
    }

    private void CompleteOffMeshLink(bool setPositionController = true)
    {
        // This guard makes every completion path run only once.
        if (! isTraversing)
        {
            return;
        }
        isTraversing = false;

        if (setPositionController)
        {
            // With false the human keeps its current position controller.
            human.SetIsPositionControlledBy(null, false);
        }

        human.humanNavigation.CompleteOffMeshLink(destination, endPos, finalDirection);
    }

    public bool DoesControlForceRagdoll()
    {
        return false;
    }

    public void SetPositionControlledHuman(HumanAI human)
    {
        
    }

    public void ForceReleaseControl(HumanAI human, bool updateHuman = true)
    {
        if (!isTraversing)
        {
            return;
        }
        // Does nothing once traversal has ended; otherwise completes early, clearing control only
        // when updateHuman is true.
        CompleteOffMeshLink(updateHuman);
        human.Log("OffMeshLinkTraverser: Human left control early!");
    }

    public bool LocksUpHuman()
    {
        return false;
    }
}
