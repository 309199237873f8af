using System;

namespace DALVINOR.MAP.Annotations {
  /// <summary>
  /// Specifies return value condition type<br/>
  /// <br/>
  /// If result of method is going to be used as boolean expression,<br/>
  /// several values are possible and have their meaning:<br/>
  /// <c>IS_TRUE</c> - method returning true means condition fulfillment,<br/>
  /// <c>IS_FALSE</c> - method returning false means condition fulfillment,<br/>
  /// <c>IS_NULL</c> - method returning null means condition fulfillment,<br/>
  /// <c>IS_NOT_NULL</c> - method returning notnull means condition fulfillment<br/>
  /// </summary>
  public enum AssertionConditionType {
    /// <summary>
    /// Condition fulfilled if annotated method returns true
    /// </summary>
    IS_TRUE,
    /// <summary>
    /// Condition fulfilled if annotated method returns false
    /// </summary>
    IS_FALSE,
    /// <summary>
    /// Condition fulfilled if annotated method returns null
    /// </summary>
    IS_NULL,
    /// <summary>
    /// Condition fulfilled if annotated method returns notnull
    /// </summary>
    IS_NOT_NULL
  }

  /// <summary>
  /// Describes allowed collection access type<br/>
  /// <br/>
  /// It could be "None", meaning no info, "Read", meaning it is useful as a condition,<br/>
  /// or "ModifyExistentContent", meaning it modifies existent content of the collection,<br/>
  /// or "UpdatedContent", meaning it updates collection all content.<br/>
  /// </summary>
  [Flags]
  public enum CollectionAccessType {
    /// <summary>
    /// No info
    /// </summary>
    None = 0x0,
    /// <summary>
    /// Method only reads collection content, the content is not modified.<br/>
    /// Useful as condition for collection, which is not <see cref="System.Collections.Generic.ICollection{T}"/><br/>
    /// </summary>
    Read = 0x1,
    /// <summary>
    /// Method modifies existent collection content
    /// </summary>
    ModifyExistingContent = 0x2,
    /// <summary>
    /// Method assigns new content to collection
    /// </summary>
    UpdatedContent = ModifyExistingContent | 0x4,
  }

  /// <summary>
  /// Indicates usage kinds (role in interaction with containing symbol).<br/>
  /// Composite values can be specified, e.g. use <c>Access || Assign</c>
  /// to specify that an entity may be both accessed and modified<br/>
  /// </summary>
  [Flags]
  public enum ImplicitUseKindFlags {
    /// <summary>
    /// Access usage, e.g. method or property call, value read, etc.<br/>
    /// When applied to a type, means type members are implicitly accessed, e.g. type members'<br/>
    /// are then called from another type members.<br/>
    /// Composition with <see cref="Default"/> kind means that type with all its members is used<br/>
    /// </summary>
    Access = 0x1,
    /// <summary>
    /// Value assign usage only, does not considered as access usage.<br/>
    /// Can be useful to mark write-only property that is actually used.<br/>
    /// Compose with <see cref="Access"/> to specify some kind of usage, or with <see cref="Default"/><br/>
    /// to mark entity itself as used<br/>
    /// </summary>
    Assign = 0x2,
    /// <summary>
    /// Value instantiation usage only.<br/>
    /// Compose with <see cref="Access"/> to specify some kind of usage, or with <see cref="Default"/><br/>
    /// to mark entity itself as used<br/>
    /// </summary>
    InstantiatedWithFixedConstructorSignature = 0x4,
    /// <summary>
    /// Value instantiation usage only.<br/>
    /// Compose with <see cref="Access"/> to specify some kind of usage, or with <see cref="Default"/><br/>
    /// to mark entity itself as used<br/>
    /// </summary>
    InstantiatedNoFixedConstructorSignature = 0x8,
    /// <summary>
    /// Access, assign and instantiation with a fixed constructor signature<br/>
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature
  }

  /// <summary>
  /// Specify what is considered used (symbol kind).<br/>
  /// Composite values can be specified, e.g. <c>Members | WithMembers</c>
  /// to specify that containing symbol, its members and all type members are considered to be used<br/>
  /// </summary>
  [Flags]
  public enum ImplicitUseTargetFlags {
    /// <summary>
    /// Symbol itself, e.g. type, anonymous method, etc.<br/>
    /// Composition with <see cref="WithMembers"/> means the type with all its members<br/>
    /// </summary>
    Default = 0x1,
    /// <summary>
    /// Useful for type marking, denotes that all type members should be considered to be used.<br/>
    /// Compose with <c>Members</c> to specify that only specific members should be used, e.g. public ones, etc.<br/>
    /// </summary>
    Itself = Default,
    /// <summary>
    /// Members of containing type, e.g. event handler or RPC service handler<br/>
    /// </summary>
    Members = 0x2,
    /// <summary>
    /// Members of all types of containting namespace, e.g. XmlSerializer looks for such types and their members<br/>
    /// </summary>
    WithMembers = Itself | Members
  }
}
