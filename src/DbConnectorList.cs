/*
 * Plain generic list of DbConnector objects, adding no members of its own.
 */
using System.Collections.Generic;

namespace Zalvalin.Basics {
  public class DbConnectorList : List<DbConnector> {
  }
}
