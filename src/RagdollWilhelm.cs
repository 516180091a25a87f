/*
 * Turns a character model into a physics ragdoll and back, and saves or restores its pose.
 * SetupRagdoll must run first: it loads a default skeleton pose from a resource, finds the bone
 * GameObjects by name, adds eight colliders, and then calls SetRagdollEnabled. Enabling resets the
 * bones to that pose, adds rigidbodies and character joints, and turns the Animator off. Disabling
 * destroys the joints and bodies and turns the Animator back on. The nested Serializable records
 * the world pose of sixteen bones, and InitFromSerializable writes them back in the same order.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class RagdollWilhelm : Ragdoll
{
    [System.Serializable]
    public class Serializable : Ragdoll.Serializable
    {
        public List<Vector3Serializable> positions = new List<Vector3Serializable>();
        public List<QuaternionSerializable> rotations = new List<QuaternionSerializable>();

        /// <summary>
        /// Stores world-space values, not local ones. The armature, wrists, hands, palm and item
        /// objects are not recorded.
        /// </summary>
        public Serializable(RagdollWilhelm ragdoll)
        {
            GameObject[] objects = new GameObject[]
            {
                ragdoll.avatar,
                ragdoll.root,
                ragdoll.hipsMain,
                ragdoll.hips,
                ragdoll.spine,
                ragdoll.chest,
                ragdoll.neck,
                ragdoll.head,
                ragdoll.shoulderLeft,
                ragdoll.shoulderRight,
                ragdoll.upperArmLeft,
                ragdoll.upperArmRight,
                ragdoll.lowerArmLeft,
                ragdoll.lowerArmRight,
                ragdoll.thighLeft,
                ragdoll.thighRight
            };
            int i = 0;
            foreach(var o in objects)
            {
                // The index i in the message is the position of the missing object in the array
                // above. For example, 2 means hipsMain.
                if(o == null)
                {
                    throw new System.Exception("GameObject " + i + " is null. Can't save ragdoll");
                }
                positions.Add(new Vector3Serializable(o.transform.position));
                rotations.Add(new QuaternionSerializable(o.transform.rotation));
                i++;
            }
        }
    }

    /// <summary>
    /// Default bone pose read in SetupRagdoll. Its positions and rotations dictionaries are keyed
    /// by transform name and hold local values.
    /// </summary>
    private SkeletonTransform defaultSkeletonTransform = null;
    /// <summary>
    /// Slots 0 to 7 hold hipsMain, head, thighLeft, thighRight, upperArmLeft, upperArmRight,
    /// lowerArmLeft and lowerArmRight. The entries are null until AddRigidBodiesAndJoints has run,
    /// and they are not cleared when the bodies are destroyed.
    /// </summary>
    private Rigidbody[] rigidbodies = new Rigidbody[8];
    /// <summary>
    /// Uses the same slot order as rigidbodies. These colliders are added once in SetupRagdoll and
    /// are never removed.
    /// </summary>
    private Collider[] colliders = new Collider[8];
    /// <summary>
    /// Guards AddRigidBodiesAndJoints and RemoveRigidBodiesAndJoints so that components are never
    /// added twice or removed twice.
    /// </summary>
    private bool hasRigidBodyAndJoints = false;

    GameObject avatar, armature, root, hipsMain, hips, spine, chest, neck, head, shoulderLeft, shoulderRight, upperArmLeft, upperArmRight, lowerArmLeft, lowerArmRight, wristLeft, wristRight, handRight, handLeft, palmRight;
    GameObject thighLeft, thighRight;
    GameObject itemLeft, itemRight;


    /// <summary>
    /// Turns off only a CapsuleCollider on this component's own GameObject. The capsules added to
    /// the bones sit on their own GameObjects and are not affected.
    /// </summary>
    private void Start()
    {
        if (GetComponent<CapsuleCollider>() != null)
        {
            GetComponent<CapsuleCollider>().enabled = false;
        }
    }

    public override void SetupRagdoll(GameObject avatar, bool ragdollEnabled)
    {
        // ragdollSetUp is set before any work is done. If a later step throws, for example because
        // a bone is missing, a second call still returns here without retrying.
        if (ragdollSetUp)
        {
            return;
        }
        ragdollSetUp = true;
        // Reads the raw bytes of a TextAsset from a Resources folder and deserializes them as a
        // SkeletonTransform. If the asset is missing, the cast yields null and .bytes throws.
        Stream skeletonDataStream = new MemoryStream((UnityEngine.Resources.Load("Characters/skeletonTransform_Wilhelm1") as TextAsset).bytes); ;
        BinaryFormatter bf = new BinaryFormatter();
        SurrogateSelector ss = new SurrogateSelector();
        // Vector3 and Quaternion are not marked serializable, so BinaryFormatter needs these
        // surrogates to rebuild the pose dictionaries.
        ss.AddSurrogate(typeof(Vector3), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), new Vector3SerializationSurrogate());
        ss.AddSurrogate(typeof(Quaternion), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), new QuaternionSerializationSurrogate());
        bf.SurrogateSelector = ss;
        defaultSkeletonTransform = (SkeletonTransform)bf.Deserialize(skeletonDataStream);
        this.avatar = avatar;
        // Each Find searches only the direct children of its parent. If a name is absent, Find
        // returns null and .gameObject throws, which stops setup here.
        armature = avatar.transform.Find("Armature").gameObject;
        root = armature.transform.Find("Position").gameObject;
        hipsMain = root.transform.Find("hipsMain").gameObject;
        hips = hipsMain.transform.Find("hips").gameObject;
        spine = hips.transform.Find("spine").gameObject;
        chest = spine.transform.Find("chest").gameObject;
        neck = chest.transform.Find("neck").gameObject;
        head = neck.transform.Find("head").gameObject;
        shoulderLeft = chest.transform.Find("shoulder.L").gameObject;
        shoulderRight = chest.transform.Find("shoulder.R").gameObject;
        upperArmLeft = shoulderLeft.transform.Find("upperArm.L").gameObject;
        upperArmRight = shoulderRight.transform.Find("upperArm.R").gameObject;
        lowerArmLeft = upperArmLeft.transform.Find("lowerArm.L").gameObject;
        lowerArmRight = upperArmRight.transform.Find("lowerArm.R").gameObject;
        wristLeft = lowerArmLeft.transform.Find("wrist.L").gameObject;
        wristRight = lowerArmRight.transform.Find("wrist.R").gameObject;
        handLeft = wristLeft.transform.Find("hand.L").gameObject;
        handRight = wristRight.transform.Find("hand.R").gameObject;
        palmRight = handRight.transform.Find("palm.R").gameObject;
        thighLeft = hips.transform.Find("thigh.L").gameObject;
        thighRight = hips.transform.Find("thigh.R").gameObject;
        // Item anchors are looked up under the hands first. If the left hand has no item.L, both
        // anchors are taken from the Position root instead. Either way, item.R must exist under
        // the same parent that supplied item.L.
        if (handLeft.transform.Find("item.L") != null)
        {
            itemLeft = handLeft.transform.Find("item.L").gameObject;
            itemRight = handRight.transform.Find("item.R").gameObject;
        }
        else
        {
            itemLeft = root.transform.Find("item.L").gameObject;
            itemRight = root.transform.Find("item.R").gameObject;
        }


        // Each bone gets its collider from AddComponent, and that collider is then configured
        // through GetComponent, which returns the first component of that type on the object.
        hipsMain.AddComponent<BoxCollider>();
        hipsMain.GetComponent<BoxCollider>().center = new Vector3(0, -0.21f, -0.08f);
        hipsMain.GetComponent<BoxCollider>().size = new Vector3(0.48f, 0.6f, 0.38f);

        head.AddComponent<SphereCollider>();
        head.GetComponent<SphereCollider>().center = new Vector3(0, 0.19f, -0.03f);
        head.GetComponent<SphereCollider>().radius = 0.30f;

        thighLeft.AddComponent<CapsuleCollider>();
        thighLeft.GetComponent<CapsuleCollider>().center = new Vector3(0f, 0.32f, -0.03f);
        thighLeft.GetComponent<CapsuleCollider>().radius = 0.12f;
        thighLeft.GetComponent<CapsuleCollider>().height = 0.49f;
        // For CapsuleCollider, direction 1 sets the capsule's long axis to the bone's local Y
        // axis. The same holds for every capsule below.
        thighLeft.GetComponent<CapsuleCollider>().direction = 1;

        thighRight.AddComponent<CapsuleCollider>();
        thighRight.GetComponent<CapsuleCollider>().center = new Vector3(0f, 0.32f, -0.03f);
        thighRight.GetComponent<CapsuleCollider>().radius = 0.12f;
        thighRight.GetComponent<CapsuleCollider>().height = 0.49f;
        thighRight.GetComponent<CapsuleCollider>().direction = 1;

        upperArmLeft.AddComponent<CapsuleCollider>();
        upperArmLeft.GetComponent<CapsuleCollider>().center = new Vector3(0.02f, 0.23f, 0.02f);
        upperArmLeft.GetComponent<CapsuleCollider>().radius = 0.08f;
        upperArmLeft.GetComponent<CapsuleCollider>().height = 0.23f;
        upperArmLeft.GetComponent<CapsuleCollider>().direction = 1;

        upperArmRight.AddComponent<CapsuleCollider>();
        upperArmRight.GetComponent<CapsuleCollider>().center = new Vector3(0.02f, 0.23f, 0.02f);
        upperArmRight.GetComponent<CapsuleCollider>().radius = 0.08f;
        upperArmRight.GetComponent<CapsuleCollider>().height = 0.23f;
        upperArmRight.GetComponent<CapsuleCollider>().direction = 1;

        lowerArmLeft.AddComponent<CapsuleCollider>();
        lowerArmLeft.GetComponent<CapsuleCollider>().center = new Vector3(0, 0.35f, 0);
        lowerArmLeft.GetComponent<CapsuleCollider>().radius = 0.08f;
        lowerArmLeft.GetComponent<CapsuleCollider>().height = 0.45f;
        lowerArmLeft.GetComponent<CapsuleCollider>().direction = 1;

        lowerArmRight.AddComponent<CapsuleCollider>();
        lowerArmRight.GetComponent<CapsuleCollider>().center = new Vector3(0, 0.35f, 0);
        lowerArmRight.GetComponent<CapsuleCollider>().radius = 0.08f;
        lowerArmRight.GetComponent<CapsuleCollider>().height = 0.45f;
        lowerArmRight.GetComponent<CapsuleCollider>().direction = 1;

        colliders[0] = hipsMain.GetComponent<Collider>();
        colliders[1] = head.GetComponent<Collider>();
        colliders[2] = thighLeft.GetComponent<Collider>();
        colliders[3] = thighRight.GetComponent<Collider>();
        colliders[4] = upperArmLeft.GetComponent<Collider>();
        colliders[5] = upperArmRight.GetComponent<Collider>();
        colliders[6] = lowerArmLeft.GetComponent<Collider>();
        colliders[7] = lowerArmRight.GetComponent<Collider>();

        // Passes carried as false, so hipsMain starts non-kinematic if the ragdoll is enabled
        // here.
        SetRagdollEnabled(ragdollEnabled, false, false);
    }

    /// <summary>
    /// When the parts already exist, only the kinematic flag of hipsMain is updated. This lets a
    /// caller switch carrying on and off without rebuilding the joints.
    /// </summary>
    public void AddRigidBodiesAndJoints(bool carried)
    {
        if (hasRigidBodyAndJoints)
        {
            hipsMain.GetComponent<Rigidbody>().isKinematic = carried;
            return;
        }
        // The masses total 12 + 5 + 3 + 3 + 2 + 1 + 2 + 1 = 29. Only hipsMain has its isKinematic
        // flag set from carried.
        hipsMain.AddComponent<Rigidbody>();
        hipsMain.GetComponent<Rigidbody>().mass = 12;
        hipsMain.GetComponent<Rigidbody>().angularDrag = 5;
        hipsMain.GetComponent<Rigidbody>().isKinematic = carried;

        head.AddComponent<Rigidbody>();
        head.GetComponent<Rigidbody>().mass = 5;
        head.GetComponent<Rigidbody>().angularDrag = 500;
        head.AddComponent<CharacterJoint>();
        // The head, thighs and upper arms are all jointed directly to hipsMain. There is no chain
        // through spine or chest.
        head.GetComponent<CharacterJoint>().connectedBody = hipsMain.GetComponent<Rigidbody>();
        head.GetComponent<CharacterJoint>().enableProjection = true;
        SetCharacterJointLimits(head.GetComponent<CharacterJoint>(), -43, 43, 30, 30);
        SetCharacterJointAnchor(head.GetComponent<CharacterJoint>(), new Vector3(0, -0.635f, -0.07f));
        // This plain assignment comes after SetCharacterJointAnchor, so whatever that call left on
        // anchor is replaced by this value.
        head.GetComponent<CharacterJoint>().anchor = new Vector3(0, -0.03f, 0);

        thighLeft.AddComponent<Rigidbody>();
        thighLeft.GetComponent<Rigidbody>().mass = 3;
        thighLeft.GetComponent<Rigidbody>().angularDrag = 500;
        thighLeft.AddComponent<CharacterJoint>();
        thighLeft.GetComponent<CharacterJoint>().connectedBody = hipsMain.GetComponent<Rigidbody>();
        thighLeft.GetComponent<CharacterJoint>().enableProjection = true;
        SetCharacterJointLimits(thighLeft.GetComponent<CharacterJoint>(), -10, 40, 70, 40);
        SetCharacterJointAnchor(thighLeft.GetComponent<CharacterJoint>(), new Vector3(-0.153f, 0.042f, -0.03f));

        thighRight.AddComponent<Rigidbody>();
        thighRight.GetComponent<Rigidbody>().mass = 3;
        thighRight.GetComponent<Rigidbody>().angularDrag = 500;
        thighRight.AddComponent<CharacterJoint>();
        thighRight.GetComponent<CharacterJoint>().connectedBody = hipsMain.GetComponent<Rigidbody>();
        thighRight.GetComponent<CharacterJoint>().enableProjection = true;
        SetCharacterJointLimits(thighRight.GetComponent<CharacterJoint>(), -30, 20, 70, 40);
        SetCharacterJointAnchor(thighRight.GetComponent<CharacterJoint>(), new Vector3(0.153f, 0.042f, -0.03f));

        upperArmLeft.AddComponent<Rigidbody>();
        upperArmLeft.GetComponent<Rigidbody>().mass = 2;
        upperArmLeft.GetComponent<Rigidbody>().angularDrag = 500;
        upperArmLeft.AddComponent<CharacterJoint>();
        upperArmLeft.GetComponent<CharacterJoint>().connectedBody = hipsMain.GetComponent<Rigidbody>();
        upperArmLeft.GetComponent<CharacterJoint>().enableProjection = true;
        SetCharacterJointLimits(upperArmLeft.GetComponent<CharacterJoint>(), -20, 70, 40, 40);
        SetCharacterJointAnchor(upperArmLeft.GetComponent<CharacterJoint>(), new Vector3(-0.195f, -0.43f, -0.05f));

        // The lower arm is built after its upper arm on purpose. connectedBody reads the upper
        // arm's Rigidbody at this moment, and a null body would attach the joint to the world
        // instead.
        lowerArmLeft.AddComponent<Rigidbody>();
        lowerArmLeft.GetComponent<Rigidbody>().mass = 1;
        lowerArmLeft.GetComponent<Rigidbody>().angularDrag = 500;
        lowerArmLeft.AddComponent<CharacterJoint>();
        lowerArmLeft.GetComponent<CharacterJoint>().connectedBody = upperArmLeft.GetComponent<Rigidbody>();
        lowerArmLeft.GetComponent<CharacterJoint>().enableProjection = true;
        SetCharacterJointLimits(lowerArmLeft.GetComponent<CharacterJoint>(), -5, 75, 40, 40);
        SetCharacterJointAnchor(lowerArmLeft.GetComponent<CharacterJoint>(), new Vector3(0, 0.351f, 0));

        upperArmRight.AddComponent<Rigidbody>();
        upperArmRight.GetComponent<Rigidbody>().mass = 2;
        upperArmRight.GetComponent<Rigidbody>().angularDrag = 500;
        upperArmRight.AddComponent<CharacterJoint>();
        upperArmRight.GetComponent<CharacterJoint>().connectedBody = hipsMain.GetComponent<Rigidbody>();
        upperArmRight.GetComponent<CharacterJoint>().enableProjection = true;
        SetCharacterJointLimits(upperArmRight.GetComponent<CharacterJoint>(), -20, 70, 40, 40);
        SetCharacterJointAnchor(upperArmRight.GetComponent<CharacterJoint>(), new Vector3(0.195f, -0.43f, -0.05f));

        lowerArmRight.AddComponent<Rigidbody>();
        lowerArmRight.GetComponent<Rigidbody>().mass = 1;
        lowerArmRight.GetComponent<Rigidbody>().angularDrag = 500;
        lowerArmRight.AddComponent<CharacterJoint>();
        lowerArmRight.GetComponent<CharacterJoint>().connectedBody = upperArmRight.GetComponent<Rigidbody>();
        lowerArmRight.GetComponent<CharacterJoint>().enableProjection = true;
        SetCharacterJointLimits(lowerArmRight.GetComponent<CharacterJoint>(), -5, 75, 40, 40);
        SetCharacterJointAnchor(lowerArmRight.GetComponent<CharacterJoint>(), new Vector3(0, 0.351f, 0));

        rigidbodies[0] = hipsMain.GetComponent<Rigidbody>();
        rigidbodies[1] = head.GetComponent<Rigidbody>();
        rigidbodies[2] = thighLeft.GetComponent<Rigidbody>();
        rigidbodies[3] = thighRight.GetComponent<Rigidbody>();
        rigidbodies[4] = upperArmLeft.GetComponent<Rigidbody>();
        rigidbodies[5] = upperArmRight.GetComponent<Rigidbody>();
        rigidbodies[6] = lowerArmLeft.GetComponent<Rigidbody>();
        rigidbodies[7] = lowerArmRight.GetComponent<Rigidbody>();

        hasRigidBodyAndJoints = true;
    }

    /// <summary>
    /// immediate picks DestroyImmediate over Destroy, which waits until the end of the frame.
    /// Calling this before AddRigidBodiesAndJoints has ever run does nothing.
    /// </summary>
    public void RemoveRigidBodiesAndJoints(bool immediate)
    {
        if (!hasRigidBodyAndJoints)
        {
            return;
        }
        if (immediate)
        {
            // Joints are removed before the rigidbodies because a CharacterJoint requires a
            // Rigidbody on its object, and Unity refuses to remove a body that a joint still
            // depends on.
            DestroyImmediate(head.GetComponent<CharacterJoint>());
            DestroyImmediate(thighLeft.GetComponent<CharacterJoint>());
            DestroyImmediate(thighRight.GetComponent<CharacterJoint>());
            DestroyImmediate(upperArmLeft.GetComponent<CharacterJoint>());
            DestroyImmediate(upperArmRight.GetComponent<CharacterJoint>());
            DestroyImmediate(lowerArmLeft.GetComponent<CharacterJoint>());
            DestroyImmediate(lowerArmRight.GetComponent<CharacterJoint>());
            foreach (Rigidbody r in rigidbodies)
            {
                DestroyImmediate(r);
            }
        }
        else
        {
            Destroy(head.GetComponent<CharacterJoint>());
            Destroy(thighLeft.GetComponent<CharacterJoint>());
            Destroy(thighRight.GetComponent<CharacterJoint>());
            Destroy(upperArmLeft.GetComponent<CharacterJoint>());
            Destroy(upperArmRight.GetComponent<CharacterJoint>());
            Destroy(lowerArmLeft.GetComponent<CharacterJoint>());
            Destroy(lowerArmRight.GetComponent<CharacterJoint>());
            foreach (Rigidbody r in rigidbodies)
            {
                Destroy(r);
            }
        }
        hasRigidBodyAndJoints = false;
    }

    /// <summary>
    /// When enabled is true, the bones are reset while no rigidbodies exist yet, then the physics
    /// parts are added. The reset at the end runs again after the Animator has been switched. Once
    /// bodies exist, that second reset skips the bones that carry a Rigidbody, unless enabled is
    /// false.
    /// </summary>
    public override void SetRagdollEnabled(bool enabled, bool carried, bool immediate)
    {
        this.ragdollEnabled = enabled;
        if (enabled)
        {
            ResetToDefaulTransforms();
            AddRigidBodiesAndJoints(carried);
        }
        else
        {
            RemoveRigidBodiesAndJoints(immediate);
        }
        avatar.GetComponent<Animator>().enabled = !enabled;
        ResetToDefaulTransforms();
    }

    /// <summary>
    /// Walks the hierarchy breadth-first from the Position root and restores the local position and
    /// rotation of every transform whose name is in the default pose. Transforms with names not in
    /// the pose are left as they are.
    /// </summary>
    private void ResetToDefaulTransforms()
    {
        Queue<Transform> q = new Queue<Transform>();
        q.Enqueue(root.transform);
        int maxIter = 0;
        // At most 100 transforms are visited. A rig with 120 transforms under root still has 20
        // queued after the loop, which triggers the exception below. The break stops Dequeue from
        // ever being called on an empty queue.
        for (maxIter = 0; maxIter < 100; maxIter++)
        {
            Transform t = q.Dequeue();
            // A transform is reset if it has no Rigidbody or if enabled is false. This keeps
            // physics-driven bones where they are while the flag is true.
            if (t.gameObject.GetComponent<Rigidbody>() == null || !enabled)
            {
                if (defaultSkeletonTransform.positions.ContainsKey(t.name))
                {
                    t.localPosition = defaultSkeletonTransform.positions[t.name];
                    t.localRotation = defaultSkeletonTransform.rotations[t.name];
                }
            }
            foreach (Transform child in t)
            {
                q.Enqueue(child);
            }
            if (q.Count == 0)
            {
                break;
            }
        }

        if (q.Count > 0)
        {
            throw new System.Exception("Too many transforms to reset");
        }
    }

    public override Vector3 GetHeadPosition()
    {
        return head.transform.position;
    }

    public override Rigidbody GetMainRigidbody()
    {
        // Returns null while no Rigidbody is present, for example before the ragdoll has been
        // enabled.
        return hipsMain.GetComponent<Rigidbody>();
    }

    public override Rigidbody GetHeadRigidbody()
    {
        return head.GetComponent<Rigidbody>();
    }

    /// <summary>
    /// The lower arm bone, not the upper arm, stands for the right arm.
    /// </summary>
    public override Transform GetRightArmTransform()
    {
        return lowerArmRight.transform;
    }

    public override Transform GetRightItemTransform()
    {
        return itemRight.transform;
    }

    public override Transform GetLeftItemTransform()
    {
        return itemLeft.transform;
    }

    public override Vector3 GetUpperBodyPosition()
    {
        return chest.transform.position;
    }

    public override Transform GetUpperBodyTransform()
    {
        return chest.transform;
    }

    public override Transform GetMainRigidBodyTransform()
    {
        return hipsMain.transform;
    }

    /// <summary>
    /// rigidbodies[0] is the hipsMain body. This fails if the ragdoll has not been enabled yet,
    /// because the slot is still null.
    /// </summary>
    public override void AddForceToUpperBody(Vector3 direction)
    {
        rigidbodies[0].AddForce(direction, ForceMode.Impulse); ;
    }

    public override Ragdoll.Serializable GetSerializable()
    {
        return new RagdollWilhelm.Serializable(this);
    }
    public override void InitFromSerializable(Ragdoll.Serializable serialRagdoll)
    {
        // A snapshot from any other Ragdoll subtype is ignored without error.
        if (!(serialRagdoll is RagdollWilhelm.Serializable))
        {
            return;
        }
        RagdollWilhelm.Serializable serial = serialRagdoll as RagdollWilhelm.Serializable;
        // The list runs parents before children. Moving a parent drags its children along, but
        // each child is then set to its own saved world pose, so the final pose matches the
        // snapshot.
        GameObject[] objects = new GameObject[]
            {
                avatar,
                root,
                hipsMain,
                hips,
                spine,
                chest,
                neck,
                head,
                shoulderLeft,
                shoulderRight,
                upperArmLeft,
                upperArmRight,
                lowerArmLeft,
                lowerArmRight,
                thighLeft,
                thighRight
            };
        int i = 0;
        foreach (var o in objects)
        {
            // Reads positions and rotations by the same index, so both lists need at least as many
            // entries as this array has.
            o.transform.position = serial.positions[i].toVector3();
            o.transform.rotation = serial.rotations[i].toQuaternion();
            i++;
        }
    }
}
