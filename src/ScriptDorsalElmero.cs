/*
 * Puts a shirt number on the player model. One digit texture is loaded into each detail slot of
 * the second material on the child named futbolista, and each is placed with a fixed offset and
 * scale. Start does this once, so changing Numero later has no effect.
 */
using UnityEngine;

public partial class ScriptDorsalElmero : MonoBehaviour {
	public GameObject cuerpo;

	// The shirt number's digits, x the left one and y the right one: 10 unless the scene sets another.
	public Vector2 Numero = new Vector2(1, 0);

	// Use this for initialization
	void Start ()
    {
        // Both digits are drawn. With the default (1, 0), _Detail gets DORSALES/0 at the
        // right-hand offset and _Detail2 gets DORSALES/1 at the left-hand offset.
        if (Numero.x <= 9)
        {
            // Whole float values format without decimals, so 3 gives the resource path DORSALES/3.
            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTexture("_Detail", Resources.Load<Texture>("DORSALES/" + Numero.y.ToString()));
            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTextureOffset("_Detail", DorsalDerecho());
            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTextureScale("_Detail", new Vector2(6, 5.68f));

            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTexture("_Detail2", Resources.Load<Texture>("DORSALES/" + Numero.x.ToString()));
            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTextureOffset("_Detail2", DorsalIzquierdo());
            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTextureScale("_Detail2", new Vector2(6, 6));

        }
        // Above 9, only y is drawn, in the single-digit position; _Detail2 still receives a
        // texture, but with a scale of zero.
        if (Numero.x > 9)
        {
            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTexture("_Detail", Resources.Load<Texture>("DORSALES/" + Numero.y.ToString()));
            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTextureOffset("_Detail", DorsalSoloDer());
            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTextureScale("_Detail", new Vector2(6, 6));

            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTexture("_Detail2", Resources.Load<Texture>("DORSALES/1"));
            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTextureScale("_Detail2", new Vector2(0, 0));
            cuerpo.transform.Find("futbolista").GetComponent<Renderer>().materials[1].SetTextureOffset("_Detail2", DorsalSoloIzq());
        }
    }
	
    /// <summary>
    /// These four methods return fixed offsets, one per placement, and Start uses them for the only
    /// positioning of the digits.
    /// </summary>
    public Vector2 DorsalSoloDer()
    {
        Vector2 valores = new Vector2(- 3.68f, - 3.91f);
        return valores;
    }
    public Vector2 DorsalSoloIzq()
    {
        Vector2 valores = new Vector2(- 0.29f, - 0.65f);
        return valores;
    }

    public Vector2 DorsalDerecho()
    {
        Vector2 valores = new Vector2(-3.93f, -3.51f);
        return valores;
    }
    public Vector2 DorsalIzquierdo()
    {
        Vector2 valores = new Vector2(-3.35f, -3.81f);
        return valores;
    }
}
