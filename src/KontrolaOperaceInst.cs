/*
 * Instance logic for the operation-check class: when the "podminka_kontroly" relation is filled,
 * the browse is limited to records whose lcs.filters.cislo_tridy is 22296.
 */
using Noris.Srv;
using Noris.Repo;

namespace Noris.Cyvelin.Synebex
{
    [ForDataType(ClassNumbers.KONTROLA_OPERACE_22, Description = "Kontrola operace")]
    [NrofClassTree(ClassNumbers.KONTROLA_35_RSTROM, 22303, false, true, 5)]
    class KontrolaOperaceInst : NrsInstance
    {
        /// <summary>
        /// KontrolniListCwl.GetKontrolyOperace passes this class number to
        /// SqlParser.ApplyFiltersToSelect.
        /// </summary>
        public const int CisloTridy = 22298;

        protected override void RelationFill(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "podminka_kontroly":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.filters.cislo_tridy", "=", "22296");
                    break;
            }
        }
    }
}
