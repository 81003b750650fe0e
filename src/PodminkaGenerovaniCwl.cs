/*
 * Edits the filter condition stored on one record of a class listed in its switch, and reports the
 * result. Init calls _FilterEdit, which chooses the filter class and attribute for ClassNumber and
 * opens the filter dialog. If the filter number changed, it writes the new number to the record.
 * Messages are gathered in _McInfo and _McErr, which PodminkaGenerovani shows afterwards.
 * PodminkaGenerovani depends on Init having run first, because the containers are created in
 * _FilterEdit.
 */
using LCS.Repo.Attachments;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;

namespace Noris.Cyvelin.Synebex
{
    class PodminkaGenerovaniCwl:NrsCowley
    {
        /// <summary>
        /// These containers are null until _FilterEdit runs.
        /// </summary>
        MessageContainer _McInfo;
        MessageContainer _McErr;

        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count != 1 )
                Message.Error("Funkci lze spustit právě nad jedním záznamem");

            _FilterEdit();

        }

        public void PodminkaGenerovani()
        {
            if (_McInfo.Count > 0 || _McErr.Count > 0)
            {
                int nodeNumber = 0;
                // Subject classes use the record's own folder as the message context. Other
                // classes use the first folder of the class.
                if (Classes.IsSubject(ClassNumber))
                {
                    nodeNumber = SqlSelect.GetFolderNumber(RecordNumbers[0]);
                }
                else
                    nodeNumber = Classes.GetClassFirstFolder(ClassNumber);
                if (_McInfo.Count > 0)
                    Message.InfoWithContext(ClassNumber, nodeNumber, RecordNumbers[0], _McInfo);
                if (_McErr.Count > 0)
                    Message.ErrorWithContext(ClassNumber, nodeNumber, RecordNumbers[0], _McErr);
            }
        }
        

        private void _FilterEdit()
        {
            BrowseFilterDP bw;
            int currentFilter, newFilter;
            int classNumber = 0;
            string attribute, currentFilterString, newFilterString;
            string attributeValue = string.Empty;
            string filterName = string.Empty;

            // Maps the edited class to the class the filter is defined on and to the attribute
            // that stores the filter number.
            switch (ClassNumber)
            {
                // Podmínka generování operace
                case 22015:
                    classNumber = 22295;
                    attributeValue = "filtr";
                    filterName = "Podmínka generování operace";
                    break;
                // Podmínka kontroly
                case 22298:
                    classNumber = 22296;
                    attributeValue = "podminka_kontroly";
                    filterName = "Podmínka kontroly";
                    break;
                // Podmínka paušálu
                case 22016:
                    classNumber = 22296;
                    attributeValue = "podminka_pausalu";
                    filterName = "Podmínka paušálu";
                    break;
                // Neznámá třída
                default:
                    Message.Error("Pro třídu %0 není definována třída filtru", Classes.GetName(ClassNumber));
                    break;

            }

            _McInfo = Message.GetContainer();
            _McErr = Message.GetContainer();

            // The current filter's text is captured before the dialog. Comparing it afterwards
            // shows whether the filter's content changed even when its number did not.
            currentFilter = SqlSelect.GetAttributeInt32(ClassNumber, RecordNumbers[0], attributeValue);
            currentFilterString = _GetFilterString(currentFilter, classNumber);

            bw = new BrowseFilterDP(currentFilter, classNumber);

            bw.PresetFilterName = filterName;
            bw.AvailableButtons.Add(BrowseFilterDP.ButtonType.Empty);
            bw.AvailableButtons.Add(BrowseFilterDP.ButtonType.SQL);

            bw.OpenDialog();
            newFilter = bw.BrowseFilterNumber;
            newFilterString = _GetFilterString(newFilter, classNumber);

            try
            {
                // The record is updated only when the number changed. The instance is retrieved,
                // the attribute is set on master row 0, and Update is called.
                if (currentFilter != newFilter)
                {
                    INrsInstance operation = NrsInstance.GetInstance(ClassNumber);
                    operation.Retrieve(RecordNumbers[0]);

                    operation.DataContainer.SetItem(operation.Master, 0, attributeValue, newFilter);
                    operation.Update();
                    // A previous value of 0 means the record had no filter. The "lcs.filters"
                    // store is then reset before the message is added.
                    if (currentFilter == 0)
                    {
                        Noris.Stores.Manager.ResetStores("lcs.filters");
                        _McInfo.Add(Message.GetMessage("GatPCB000018", newFilter));
                    }
                    else
                        _McInfo.Add(Message.GetMessage("GatPCB000019", currentFilter, newFilter));
                }
                // Reports edits made inside an existing filter, for example changed conditions on
                // the same filter number.
                if(currentFilter  > 0 && currentFilterString != newFilterString)
                    _McInfo.Add(Message.GetMessage("GatPCB000020", currentFilterString, newFilterString));

            }
            catch (NrsException ex)
            {
                _McErr.Add(ex.Message);

                // Inside a transaction the exception is rethrown after being recorded, so the
                // caller's transaction sees the failure. Outside one, it is only collected.
                if (DbTransaction.IsTransaction)
                    throw;
            }

        }

        /// <summary>
        /// Applies the filter to a parser for the class and its first folder. It returns the
        /// filter's text snapshot over the whole class, which is used only for comparison.
        /// </summary>
        public static string  _GetFilterString(int filterNumber, int classNumber)
        {
            string result;
            BigFilter filter = new BigFilter( filterNumber);
            filter.Apply(new SqlParser(string.Empty, classNumber, Classes.GetClassFirstFolder(classNumber)));

            result = filter.SnapShot(filter.WholeClass);

            return result;
        }
    }
}
