/*
 * Runs after the function it is registered on finishes, and revisits each of that function's
 * invoice headers. For each invoice it looks for a subject linked to the invoice's organization by
 * relation 5896 whose name, upper-cased, contains DUFLEX. It stores that subject in
 * cislo_penal_fce, or sets the field to null when none is found. The update is issued only when
 * the stored value differs.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
  class FunctionExtender835 : IFunctionExtender
  {
    /// <summary>
    /// Kept so the handler can read the function's RecordNumbers after it is done.
    /// </summary>
    NrsCowley cwl;

    public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
    {
      cwl = sender as NrsCowley;
      cwl.DoneEvent += cwl_DoneEvent;
    }

    private void cwl_DoneEvent(object sender, NrsCowley.DoneEventArgs e)
    {
      for (int i = 0; i < cwl.RecordNumbers.Count; i++)
      {
        var fakturaCs = cwl.RecordNumbers[i];
        /*Prirazeni daneho provozu pri splneni podminek
         * Ostatni situace ponechavaji stavajici nastaveni z Fa.
         */
        var select = $@"select top 1 v.cislo_vztaz_subjektu from lcs.faktura_vydana_hlavicka fh join lcs.vztahysubjektu v on v.cislo_vztahu = 5896 and v.cislo_subjektu = fh.organizace join lcs.subjekty s on s.cislo_subjektu = v.cislo_vztaz_subjektu and upper(s.nazev_subjektu) like '%DUFLEX%' where fh.cislo_subjektu = {Format.ToSql(fakturaCs)}";
        // top 1 without ordering picks one matching subject. A result of 0 or less counts as no
        // match and clears the field.
        int newProvoz = SqlSelect.GetInt32(select);
        select = $"select cislo_penal_fce from lcs.faktura_vydana_hlavicka where cislo_subjektu = {Format.ToSql(fakturaCs)}";
        int oldProvoz = SqlSelect.GetInt32(select);
        // Matching values are skipped, so an invoice whose value already agrees gets no update
        // statement.
        if (newProvoz != oldProvoz)
        {
          if (newProvoz > 0)
            select = $"update lcs.faktura_vydana_hlavicka set cislo_penal_fce = {Format.ToSql(newProvoz)} where cislo_subjektu = {Format.ToSql(fakturaCs)}";
          else
            select = $"update lcs.faktura_vydana_hlavicka set cislo_penal_fce = null  where cislo_subjektu = {Format.ToSql(fakturaCs)}";
          SqlSelect.ExecuteNonQuery(select);
        }
      }
    }
  }
}
