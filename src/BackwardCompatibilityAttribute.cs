using System;

namespace Zalvalin.Basics {

    /// <summary>
    /// Attribute for backward compatibility
    /// </summary>
    public class BackwardCompatibilityAttribute : Attribute {
    }
}
