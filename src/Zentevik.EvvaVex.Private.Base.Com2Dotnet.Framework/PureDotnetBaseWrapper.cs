using System;
using System.Runtime.Remoting;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
 /// <summary>
 /// Wraps one external COM object and registers itself in the factory cache under that object's
 /// identity pointer, so that each COM object maps to at most one live wrapper.
 /// </summary>
 public class PureDotnetBaseWrapper : MarshalByRefObject, IDotnetWrapper, IDecorator
 {
  private int hashCode;
  protected internal object comExternObject;
  private IntPtr intPtrForIdentity = IntPtr.Zero;

  /// <summary>
  /// Destructor used to dereference the Identity cookie
  /// </summary>
  ~PureDotnetBaseWrapper()
  {
   // Zero means no identity reference is held; a non-zero value was handed over by
   // CacheWrapperObject and is given back only here.
   if (intPtrForIdentity != IntPtr.Zero)
   {
    ComUtils.ReleaseForIdentity(intPtrForIdentity);
    intPtrForIdentity = IntPtr.Zero;
   }
  }

  /// <summary>
  /// The object being wrapped. For classes deriving from ComScriptableClass, returns the native object inside the ComScriptableClass.
  /// </summary>
  /// <returns>The object m_pnative points to</returns>
  public virtual Object GetExternalCOMObject()
  {
   return comExternObject;
  }

  /// <summary>
  /// Sets the object being wrapped. For classes deriving from ComScriptableClass, sets the native object inside the ComScriptableClass.
  /// </summary>
  /// <param name="externCOMObject">The object to wrap.</param>
  /// <returns>cached wrapper, can be null</returns>
  public virtual IDotnetWrapper SetExternalCOMObject(object externCOMObject)
  {
   // Zero means the hash is not yet computed, so the next GetHashCode uses the new identity
   // pointer.
   hashCode = 0;
   // Drops the cache entry of the previously wrapped object; a null object (first call) is
   // ignored.
   PureDotnetWrapperFactory.ReleaseWrapperObject(comExternObject);
   comExternObject = externCOMObject;
   // A null result means this wrapper is now the cached one. A non-null result is an existing live
   // wrapper for the same COM object; intPtrForIdentity then stays unchanged and callers should
   // use the returned wrapper.
   return PureDotnetWrapperFactory.CacheWrapperObject(comExternObject, this, ref intPtrForIdentity);
  }

  /// <summary>
  /// Sets the object being wrapped. For classes deriving from ComScriptableClass, sets the native object inside the ComScriptableClass.
  /// </summary>
  /// <param name="obj">The object to wrap.</param>
  /// <returns>this object. For future extension purposes.</returns>
  public virtual IDecorator SetDecoratedObject(object obj)
  {
   return (IDecorator)SetExternalCOMObject(obj);
  }

  /// <summary>
  /// The object being wrapped. For classes deriving from ComScriptableClass, returns the native object inside the ComScriptableClass.
  /// </summary>
  /// <returns>The object m_pnative points to</returns>
  public Object GetDecoratedObject()
  {
   return GetExternalCOMObject();
  }

  /// <summary>
  /// Assigns the external object referenced by the given identifier to this non-scriptable
  /// wrapper.
  /// </summary>
  /// <remarks>
  /// Note that an external <i>scriptable</i> object cannot be assigned this way -
  /// it simply isn't possible, because any scriptable maker has to be called from
  /// within the scripitng engine.
  /// </remarks>
  /// <returns>this object (for CallChains)</returns>
  public virtual IDecorator SetDecoratedClassIdentifier(string id)
  {
   return (IDecorator)SetExternalCOMObject(ComUtils.GetDecoratedClassIdentifier(id, true));
  }

  /// <summary>
  /// Indicates if an object is equal to the current exported object.
  /// </summary>
  /// <param name="inInstance">The object to compare to.</param>
  /// <returns>True if the inInstance is equal to the current object.</returns>
  public override bool Equals(object inInstance)
  {
   bool isSame;

   isSame = (this == inInstance);
   if (!isSame)
   {
    IDotnetWrapper otherWrapper = inInstance as IDotnetWrapper;
    if (otherWrapper != null)
    {
     // Wrappers of the same COM object compare equal even when they are different .NET instances.
     isSame = ComUtils.CheckObjectIsSame(GetExternalCOMObject(), otherWrapper.GetExternalCOMObject());
    }
   }

   return isSame;
  }

  /// <summary>
  /// get the hash code.
  /// </summary>
  public override int GetHashCode()
  {
   if (hashCode == 0)
   {
    // Stays 0 while no identity is registered, so the value is recomputed until one is.
    hashCode = intPtrForIdentity.GetHashCode();
   }
   return hashCode;
  }
 }
}
