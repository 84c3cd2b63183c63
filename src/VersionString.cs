/*
 * Exposes the build version text as a writable static string.
 */
using UnityEngine;

public static class VersionString
{
	public static string Value = "V:4d62bed5a248+";
}
