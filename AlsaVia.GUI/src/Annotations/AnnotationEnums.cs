using System;
using AlsaVia.GUI.Annotations;

// ReSharper disable InconsistentNaming
#pragma warning disable 1591

namespace AlsaVia.GUI.Annotations
{
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Default is 7: access, assignment and fixed-signature construction, but not
    /// InstantiatedNoFixedConstructorSignature (8).
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    /// <summary>
    /// Each member is its own bit so they can be combined; new members need a power of two.
    /// </summary>
    InstantiatedNoFixedConstructorSignature = 8,
  }

  /// <summary>
  /// Specify what is considered to be used implicitly when marked
  /// with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>.
  /// </summary>
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    Default = Itself,
    Itself = 1,
    Members = 2,
    /// <summary>
    /// WithMembers is 3, covering the marked symbol and its members.
    /// </summary>
    WithMembers = Itself | Members
  }

  /// <summary>
  /// UpdatedContent is 6, so a test for ModifyExistingContent also matches it.
  /// </summary>
  [Flags]
  public enum CollectionAccessType
  {
    /// <summary>Method does not use or modify content of the collection.</summary>
    None = 0,

    /// <summary>Method only reads content of the collection but does not modify it.</summary>
    Read = 1,

    /// <summary>Method can change content of the collection but does not add new elements.</summary>
    ModifyExistingContent = 2,

    /// <summary>Method can add new elements to the collection.</summary>
    UpdatedContent = ModifyExistingContent | 4
  }

  /// <summary>
  /// Indicates when expression should be checked against null.
  /// Useful for writing Assert calls with null-checks in asserts library. 
  /// </summary>
  public enum AssertionConditionType
  {
    /// <summary>Constant expression is only checked for <see langword="true"/>.</summary>
    IS_TRUE = 0,
    /// <summary>Constant expression is only checked for <see langword="false"/>.</summary>
    IS_FALSE = 1,
    /// <summary>Constant expression is checked for null.</summary>
    IS_NULL = 2,
    /// <summary>Constant expression is checked for not-null.</summary>
    IS_NOT_NULL = 3,
  }
}
