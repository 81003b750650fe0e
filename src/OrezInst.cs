/*
 * Instance class whose only member of its own is an empty public constructor.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
  internal class OrezInst : NrsInstance
  {
    public OrezInst()
    {
    }
  }
}
