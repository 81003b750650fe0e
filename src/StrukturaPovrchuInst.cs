/*
 * Declares four instance classes over NrsInstance; three of them expose their class number as the
 * CisloTridy constant.
 */
using System;
using Noris.LCS.Base;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
	internal class VychoziStrukturyPovrchuInst : NrsInstance
	{
	}
	
	internal class StrukturaPovrchuInst : NrsInstance
	{
		public const Int32 CisloTridy = 22411;
	}
	
	internal class StrukturaPlochyInst : NrsInstance
	{
		public const Int32 CisloTridy = 22640;
	}
	
	internal class StrukturaHranyInst : NrsInstance
	{
		public const Int32 CisloTridy = 22641;
	}
}
