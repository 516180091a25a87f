/*
 * Moves a human with a NavMeshAgent and switches to a NavMeshObstacle once the human has stood
 * still long enough. CustomUpdate runs each frame: it finishes a delayed agent activation, snaps
 * the human back onto the NavMesh when needed, updates the standing timer, hands off-mesh links to
 * an OffMeshLinkTraverser or to wall destruction, and nudges the agent past corners it circles.
 * UpdateAgentEnabled and EnableAgent turn the obstacle off before the agent is turned on, and the
 * traverser calls CompleteOffMeshLink back when it finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;

public class HumanNavigation
{
    private HumanAI human;
    private NavMeshAgent agent;
    private NavMeshObstacle obstacle;
    private OffMeshLinkTraverser offMeshLinkTraverser;

    /// <summary>
    /// Frame on which a delayed agent activation was requested, or -1 when none is pending; any
    /// positive value makes IsWaitingUntilAgentEnabled true.
    /// </summary>
    private int navMeshEnableFrame = -1;
    private Dictionary<long, float> recentlyUnreachableInteractables = new Dictionary<long, float>();

    private const float standingVelocity = 0.1f;
    /// <summary>
    /// Frames longer than this add nothing to the standing timer, so a single slow frame cannot
    /// turn the agent into an obstacle.
    /// </summary>
    private const float minimumAssumedFrameTime = 0.12f;
    private const float standingDurationUntilSwitchToObstacle = 0.4f;
    private const float defaultSpeed = 2.5f;
    /// <summary>
    /// Seconds spent stopped; SetDestination sets it to -2, which adds a 2 s grace on top of the
    /// 0.4 s threshold before the switch to an obstacle.
    /// </summary>
    private float standingDuration = 0f;
    private float previousLengthToCorner;
    private int previousCornerCount;

    public HumanNavigation(HumanAI human, NavMeshAgent agent, NavMeshObstacle obstacle)
    {
        this.human = human;
        this.agent = agent;
        this.obstacle = obstacle;
    }

    public void Start()
    {
        obstacle.enabled = false;
        EnableAgent();
    }

    public void Teleport(Vector3 position)
    {
        agent.Warp(position);
    }

    public void SetWalkSpeed(float factor)
    {
        agent.speed = HumanNavigation.defaultSpeed * factor;
    }

    public void CustomUpdate()
    {
        // An activation requested on frame N happens on the first update at frame N+1 or later; if
        // the human is not within 0.4 of the NavMesh it is first snapped onto it.
        if (navMeshEnableFrame > 0 && Time.frameCount >= navMeshEnableFrame + 1)
        {
            if (obstacle.enabled)
            {
                human.Log("erroneously enabling agent");
            }
            if (!NavMesh.SamplePosition(human.GetPosition(), out NavMeshHit hit, 0.4f, GetAreaMask()))
            {
                ForceNavMeshTeleport();
            }

            agent.enabled = true;
            navMeshEnableFrame = -1;
        }

        if (agent.enabled && !agent.isOnNavMesh)
        {
            ForceNavMeshTeleport();
        }

        // Compared squared: moving means faster than 0.1, i.e. sqrMagnitude above 0.01.
        bool agentIsMoving = agent.velocity.sqrMagnitude > standingVelocity * standingVelocity;
        // An OffMeshLinkTraverser is the only position controller that does not count as stopping
        // the agent.
        bool agentIsStopped = !agent.enabled || !agentIsMoving || (human.IsPositionControlled() && !(human.positionController is OffMeshLinkTraverser));

        CustomUpdateStandingDuration(agentIsStopped);
        CustomUpdateHandleOffmeshLinks();
        CustomUpdateHandleNarrowPassages(agentIsStopped);
        CustomUpdateDebugView();
    }

    private void ForceNavMeshTeleport()
    {
        NavMeshHit hit;
        // The huge search radius finds the nearest NavMesh point anywhere; the exception report is
        // logged whether or not a point was found.
        if (NavMesh.SamplePosition(human.GetPosition(), out hit, 1e9f, GetAreaMask()))
        {
            Teleport(hit.position);
        }
        ExceptionReporter.LogException("Agent not on Navmesh", Environment.StackTrace);
    }

    private void CustomUpdateStandingDuration(bool agentIsStopped)
    {
        if (agentIsStopped && (human.positionController == null || !(human.positionController is OffMeshLinkTraverser)))
        {
            if (Time.deltaTime < minimumAssumedFrameTime)
            {
                standingDuration += Time.deltaTime;
                if (standingDuration >= standingDurationUntilSwitchToObstacle)
                {
                    UpdateAgentEnabled();
                }
            }
        }
        else
        {
            // Moving resets a positive timer to 0 but keeps a negative grace value set by
            // SetDestination.
            standingDuration = Mathf.Min(standingDuration, 0f);
        }
    }

    private void CustomUpdateHandleOffmeshLinks()
    {
        if (agent.enabled && agent.isOnOffMeshLink)
        {
            // A link belonging to a Wall is not walked: with an active interaction the task
            // becomes destroying the wall, keeping the current issuer flag and priority; in both
            // cases the link is completed and the agent warped to where the human stands.
            Wall wall = agent.currentOffMeshLinkData.offMeshLink.gameObject.GetComponent<Wall>();
            if (wall != null)
            {
                if (human.GetCurrentInteraction() != Interaction.NoInteraction)
                {
                    human.SetCurrentTask(new InteractionInfo(Interaction.Destroy, wall.GetInteractable(), restrictions: null, issuedByAI: human.GetCurrentInteractionInfo().issuedByAI, priority: human.GetCurrentInteractionInfo().priority), false);
                    this.EnableAgent(false);
                    agent.CompleteOffMeshLink();
                    agent.Warp(human.GetPosition());

                }
                else
                {
                    agent.CompleteOffMeshLink();
                    agent.Warp(human.GetPosition());
                }
            }
            else if (offMeshLinkTraverser == null || !offMeshLinkTraverser.isTraversing)
            {
                // A traverser is created only when none is mid-traversal, so a link seen on
                // consecutive frames starts one traversal.
                Vector3 currentDestination = agent.destination;
                offMeshLinkTraverser = new OffMeshLinkTraverser(agent.currentOffMeshLinkData.offMeshLink, currentDestination, agent, this, human);
            }
        }
    }

    private void CustomUpdateHandleNarrowPassages(bool agentIsStopped)
    {
        if (!agentIsStopped && !agent.isOnOffMeshLink && agent.hasPath && agent.path.corners.Length > 2)
        {
            float lengthToCorner = Vector3.Distance(agent.path.corners[0], agent.path.corners[1]);
            int cornerCount = agent.path.corners.Length;
            // Detects the agent circling a corner: the distance to the next corner was below a
            // frame-scaled threshold and now grows with the same corner count. The threshold is
            // min(0.8, 0.15 * deltaTime / 0.016): 0.15 at 60 fps, 0.6 at about 16 fps, capped at
            // 0.8.
            if (previousLengthToCorner > 0f && cornerCount == previousCornerCount && lengthToCorner > previousLengthToCorner 
                 && previousLengthToCorner < Mathf.Min(0.8f, 0.15f * Time.deltaTime / 0.016f))
            {
                if (agent.path.corners.Length >= 3)
                {
                    // The human is placed just past the corner, 0.1 along the next path segment.
                    human.SetPosition(agent.path.corners[1] + (agent.path.corners[2] - agent.path.corners[1]).normalized * HumanNavigation.standingVelocity);
                }
                else
                {
                    human.SetPosition(agent.path.corners[1]);
                }
                previousLengthToCorner = -1f;
            }
            previousLengthToCorner = lengthToCorner;
            previousCornerCount = cornerCount;
        }
    }

    private void CustomUpdateDebugView()
    {
        if (IngameDebugger.IsDebuggingEnabled() && agent.enabled && agent.hasPath)
        {
            for (int i = 0; i < agent.path.corners.Length - 1; i++)
            {
                Debug.DrawLine(agent.path.corners[i] + Vector3.up * 0.5f, agent.path.corners[i + 1] + Vector3.up * 0.5f, Color.red);
            }
        }
    }

    public void UpdateAgentEnabled()
    {
        if (IsWaitingUntilAgentEnabled() || agent == null)
        {
            return;
        }

        bool isRagdollEnabled = human.GetRagdoll().IsRagdollEnabled();
        // The agent is wanted only without ragdoll, when not buried, with no position controller
        // other than a traverser, and while the standing timer is under the threshold.
        bool shouldBeActivated = !isRagdollEnabled && !human.buried && (human.positionController == null || human.positionController is OffMeshLinkTraverser);
        shouldBeActivated = shouldBeActivated && standingDuration < standingDurationUntilSwitchToObstacle && !human.buried;

        // Turning the obstacle off before enabling the agent keeps both from being on together;
        // with a ragdoll both end up off.
        if (shouldBeActivated)
        {
            obstacle.enabled = !shouldBeActivated;
        }

        agent.enabled = shouldBeActivated;
        obstacle.enabled = !shouldBeActivated && !isRagdollEnabled;
    }

    public void EnableAgent(bool delayNavMeshAgentActivation = true)
    {
        standingDuration = 0f;
        // Returns when already enabled, when a delayed activation is pending and another delay is
        // asked for, or when buried; the timer reset above still happens.
        if (agent.enabled || (IsWaitingUntilAgentEnabled() & delayNavMeshAgentActivation) || human.buried)
        {
            return;
        }
        obstacle.enabled = false;
        human.Log("EnableNavMeshAgent");
        // A delayed activation is finished by CustomUpdate on a later frame; an immediate one also
        // cancels any pending request.
        if (delayNavMeshAgentActivation)
        {
            navMeshEnableFrame = Time.frameCount;
        }
        else
        {
            agent.enabled = true;
            navMeshEnableFrame = -1;
        }
    }

    public void ForceCompleteOffMeshLink()
    {
        offMeshLinkTraverser.ForceReleaseControl(human);
    }

    public void CompleteOffMeshLink(Vector3 destination, Vector3 endPosition, Vector3 endDirection)
    {
        // Called by the traverser when done: the agent is enabled without delay, warped to the
        // link end, and given full speed along the link direction so it leaves the link already
        // moving.
        EnableAgent(false);
        agent.Warp(endPosition);
        agent.CompleteOffMeshLink();
        agent.SetDestination(destination);
        agent.velocity = endDirection.normalized * agent.speed;
    }

    public bool IsWaitingUntilAgentEnabled()
    {
        return navMeshEnableFrame > 0;
    }

    public bool IsAgentEnabled()
    {
        return agent.enabled;
    }

    public bool IsObstacleEnabled()
    {
        return obstacle.enabled;
    }

    public void SetDestination(Vector3 dest)
    {
        previousLengthToCorner = -1f;

        human.Log("set destination");
        // The path is computed once from the human's current position with autoRepath off; the
        // corner tracking above was reset for the new path.
        agent.autoRepath = false;
        NavMeshPath path = new NavMeshPath();
        NavMesh.CalculatePath(human.GetPosition(), dest, agent.areaMask, path);
        agent.SetPath(path);
        agent.isStopped = false;
        standingDuration = -2f;
    }

    public void DisableAvoidance()
    {
        agent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
    }

    public void StopAgent(bool forceNow = false)
    {
        if (agent.enabled && agent.isOnNavMesh)
        {
            agent.isStopped = true;
            if (forceNow)
            {
                agent.enabled = false;
            }
        }
        agent.obstacleAvoidanceType = ObstacleAvoidanceType.GoodQualityObstacleAvoidance;
        // Setting the timer to the threshold makes the following UpdateAgentEnabled switch to the
        // obstacle at once, unless a ragdoll is on.
        standingDuration = standingDurationUntilSwitchToObstacle;
        UpdateAgentEnabled();
        human.Log("Set Agent stopped");
    }

    public int GetAreaMask()
    {
        return agent.areaMask;
    }

    public Vector3 GetVelocity()
    {
        return agent.velocity;
    }

    public void CouldntReachInteractable(long ID)
    {
        if (ID <= 0)
        {
            return;
        }
        recentlyUnreachableInteractables[ID] = Time.time;
    }

    public bool IsInteractableProbablyReachable(long ID)
    {
        if (ID <= 0)
        {
            return true;
        }
        // IDs of 0 or below are never recorded and always count as reachable; a recorded ID counts
        // as reachable again 20 s after its last failure.
        return !recentlyUnreachableInteractables.ContainsKey(ID) || Time.time - recentlyUnreachableInteractables[ID] > 20f;
    }

    public bool IsWalkingOnOffMeshLink()
    {
        return offMeshLinkTraverser != null && offMeshLinkTraverser.isTraversing;
    }

    public bool DoesAgentHaveInvalidPath()
    {
        return agent.enabled && agent.path.corners.Length < 2;
    }
}
