/*
 * Fills one stats row by writing a title and a value into its two Text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsPanelStatScript : MonoBehaviour 
{
	
	public Text statTitleText;
	public Text statText;
	
	public void SetText(string statTitle, string stat)
	{
		statTitleText.text = statTitle;
		statText.text = stat;
	}
}
