using UnityEngine;

[RequireComponent(typeof(MeshFilter))]

[RequireComponent(typeof(MeshRenderer))]

public class CombineMeshes : MonoBehaviour
{
    private void Start()
    {
        // The search includes this object's own MeshFilter, which is then skipped or merged along
        // with the children.
        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();

        CombineInstance[] combine = new CombineInstance[meshFilters.Length];

        int count = 0;

        int num_vertices = 0;

        Vector3 position = transform.position;

        // The parent waits at the origin while the matrices are taken. Each is taken relative to
        // this object, so its position, rotation and scale are applied once, when it draws the mesh.
        transform.position = Vector3.zero;

        for (int i = 0; i < meshFilters.Length; i++)
        {
            if (meshFilters[i].sharedMesh == null)
                continue;

            // Keeps the merged mesh under the 16-bit index limit. Meshes that would cross it stay
            // visible as separate objects.
            if (num_vertices + meshFilters[i].sharedMesh.vertices.Length >= 65000)
                continue;	// skip this one

            combine[count].mesh = meshFilters[i].sharedMesh;

            combine[count].transform = transform.worldToLocalMatrix * meshFilters[i].transform.localToWorldMatrix;

            // Merged sources are hidden; if this object is also a source, it is reactivated below.
            meshFilters[i].gameObject.SetActive(false);

            num_vertices += meshFilters[i].sharedMesh.vertices.Length;

            count++;
        }

        transform.position = position;

        // Skipped filters leave trailing slots with no mesh, so only the filled ones are combined.
        System.Array.Resize(ref combine, count);

        transform.GetComponent<MeshFilter>().mesh = new Mesh();
        transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
        transform.gameObject.SetActive(true);
    }
}
