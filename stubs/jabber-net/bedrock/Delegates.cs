// Stands in for the delegates of jabber-net's "bedrock" library (ExceptionHandler, ObjectHandler).
using System;

namespace bedrock
{
    /// <summary>An error happened on the object that raises the event.</summary>
    public delegate void ExceptionHandler(object sender, Exception ex);

    /// <summary>A plain notification from the object that raises the event.</summary>
    public delegate void ObjectHandler(object sender);
}
