/*
 * Instance class with no members of its own, so all its behaviour comes from NrsInstance.
 */
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
  public class CestyInst : NrsInstance
  {
  }
}
