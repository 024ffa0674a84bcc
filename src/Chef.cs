/*
 * Serializable data holder for a chef's id, name, title and biography.
 */
using System;

[Serializable]
public class Chef
{
    public string id;
    public string name;
    public string title;
    public string biography;
}
