/*
 * Each frame, when a text component is set, reads the vertex array of its mesh and counts the
 * vertices.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CaretPosition : MonoBehaviour 
{
    public TextMeshProUGUI tmp;
    public GameObject caret;

    private Vector2 position = new Vector2();
    
    private void Update()
    {
        if (tmp == null)
        {
            return;
        }

        Vector3[] verts = tmp.mesh.vertices;

        int count = verts.Length;
    }
}
