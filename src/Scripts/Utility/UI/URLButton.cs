/*
 * Opens URL when the attached button is clicked, reading the field at click time.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class URLButton : MonoBehaviour {

    public string URL;

	void Start ()
    {
        GetComponent<Button>().onClick.AddListener(() => { Application.OpenURL(URL); });
	}
}
