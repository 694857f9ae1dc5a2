/*
 * Declares marker attributes with no runtime behavior of their own. Only
 * RazorPageBaseTypeAttribute stores data, a base type name and an optional page name; the other
 * classes are empty and differ only in what their AttributeUsage lets them be placed on.
 */
using System;

#pragma warning disable 1591

namespace AlsaVia.GUI.Annotations
{
  /// <summary>
  /// AllowMultiple lets one assembly carry several of these, for example one per page name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorPageBaseTypeAttribute : Attribute
  {
    /// <summary>
    /// PageName stays null with this overload.
    /// </summary>
    public RazorPageBaseTypeAttribute([NotNull] string baseType)
    {
      BaseType = baseType;
    }

    public RazorPageBaseTypeAttribute([NotNull] string baseType, string pageName)
    {
      BaseType = baseType;
      PageName = pageName;
    }

    /// <summary>
    /// The attribute does not enforce itself; the constructors store the argument unchecked.
    /// </summary>
    [NotNull]
    public string BaseType { get; }

    [CanBeNull]
    public string PageName { get; }
  }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorHelperCommonAttribute : Attribute
  {
    public RazorHelperCommonAttribute()
    {
    }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public sealed class RazorLayoutAttribute : Attribute
  {
    public RazorLayoutAttribute()
    {
    }
  }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteLiteralMethodAttribute : Attribute
  {
    public RazorWriteLiteralMethodAttribute()
    {
    }
  }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteMethodAttribute : Attribute
  {
    public RazorWriteMethodAttribute()
    {
    }
  }

  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class RazorWriteMethodParameterAttribute : Attribute
  {
    public RazorWriteMethodParameterAttribute()
    {
    }
  }
}
