/*
 * Two static ids read without any instance; the host sets both to 1 before building a screen.
 */
using UnityEngine;

public class login : MonoBehaviour
{
	public static int loginid;
	public static int loginowner;
}
