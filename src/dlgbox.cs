/*
 * Message box: errbox shows the text and sets dlgresult to -1; close hides it and sets dlgresult
 * to 1.
 */
using UnityEngine;
using TMPro;

public class dlgbox : MonoBehaviour
{
	public TMP_Text message;

	public int dlgresult;

	public void errbox(string s)
	{
		message.text=s;
		dlgresult=-1;
		gameObject.SetActive(true);
	}

	// bouton OK
	public void close()
	{
		gameObject.SetActive(false);
		dlgresult=1;
	}
}
