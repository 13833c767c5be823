/*
 * Attribute that carries a notification name, set in its constructor and readable through
 * NotifyName.
 */
using System;

public sealed class NotifyMethod : Attribute
{
    private string notifyName;
    public string NotifyName
    {
        get { return notifyName; }
        set { notifyName = value; }
    }
    public NotifyMethod(String notifyName)
    {
        NotifyName = notifyName;
    }
}
