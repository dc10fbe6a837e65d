/*
 * Mutable holder for the six text fields of one check result (id, title, category, status,
 * description and remarks), each read and written through a get/set method pair; every field stays
 * null until it is set, and no setter checks its value.
 */
namespace App.Reporting
{
    public sealed class CheckSummary
    {
        private string _id;
        private string _title;
        private string _category;
        private string _status;
        private string _description;
        private string _remarks;

        public string GetId() => _id;

        public void SetId(string value) => _id = value;

        public string GetTitle() => _title;

        public void SetTitle(string value) => _title = value;

        public string GetCategory() => _category;

        public void SetCategory(string value) => _category = value;

        public string GetStatus() => _status;

        public void SetStatus(string value) => _status = value;

        public string GetDescription() => _description;

        public void SetDescription(string value) => _description = value;

        public string GetRemarks() => _remarks;

        public void SetRemarks(string value) => _remarks = value;
    }
}
