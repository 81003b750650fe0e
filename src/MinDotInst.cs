/*
 * Declares an instance class that inherits NrsInstance and adds no members of its own.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
  public class MinDotInst : NrsInstance
  {
  }
}
