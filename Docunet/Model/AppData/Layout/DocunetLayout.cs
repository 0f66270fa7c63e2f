/*
 * A layout record that pairs an owner with a configuration stored as a raw JSON string; each
 * setter goes through SetProperty, so assignments raise change notifications.
 */
using Dordetro.Core.Model.AppData;
using Docunet.Model.Documents;
using Newtonsoft.Json;
using Docunet.Model.AppData.Documents;
using Docunet.Model.DataInterfaces;
using Docunet.Services;
using Prism.Unity;

namespace Docunet.Model.AppData.Layout
{
    public class DocunetLayout : AppDataBase, IDocunetLayoutRecord
    {

        public string Owner { get { return owner; } set { SetProperty(ref owner, value); } }
        private string owner;
        public string ConfigJson { get { return config; } set { SetProperty(ref config, value); } }
        private string config;
    }
}
