/*
 * Marker attribute: DataEngineList instantiates exported types carrying it as engines.
 */
using System;

namespace Zalvalin.Basics {


  public class DataEngineAttribute : Attribute {
  }
}
