/*
 * Captures the local position, rotation and scale of every transform under root and writes them
 * with BinaryFormatter to targetFile under Application.dataPath. Setting shouldExport, for
 * instance from the Inspector, triggers one export on the next Update, which clears the flag
 * first.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class SkeletonTransformExporter : MonoBehaviour
{
    public bool shouldExport;
    public GameObject root;
    public string targetFile;

    void Start()
	{
		
	}

    private void Update()
    {
		if (shouldExport)
        {
            shouldExport = false;
            RecordAndExport();
        }
	}

    private void RecordAndExport()
    {
        SkeletonTransform transform = new SkeletonTransform();

        Queue<Transform> childrenInDepth = new Queue<Transform>();
        childrenInDepth.Enqueue(root.transform);
        List<string> processedTransforms = new List<string>();
        // Walks the hierarchy breadth-first through the queue and records each transform under its
        // name; a name already seen is logged and skipped together with its children.
        while (childrenInDepth.Count > 0)
        {
            var v = childrenInDepth.Dequeue();
            if (processedTransforms.Contains(v.name))
            {
                Debug.LogError("bones with same name in skeleton");
                continue;
            }

            transform.positions.Add(v.name, v.localPosition);
            transform.rotations.Add(v.name, v.localRotation);
            transform.scales.Add(v.name, v.localScale);
            processedTransforms.Add(v.name);

            foreach (Transform child in v)
            {
                childrenInDepth.Enqueue(child);
            }
        }


        BinaryFormatter bf = new BinaryFormatter();

        // set up custom serialization surrogates
        SurrogateSelector ss = new SurrogateSelector();
        // The surrogates tell BinaryFormatter how to write the Vector3 and Quaternion values held
        // in the SkeletonTransform.
        ss.AddSurrogate(typeof(Vector3), new StreamingContext(StreamingContextStates.All), new Vector3SerializationSurrogate());
        ss.AddSurrogate(typeof(Quaternion), new StreamingContext(StreamingContextStates.All), new QuaternionSerializationSurrogate());
        bf.SurrogateSelector = ss;

        // save the file
        FileStream file = File.Create(Application.dataPath + "/" + targetFile);
        bf.Serialize(file, transform);
        file.Close();
    }
}
