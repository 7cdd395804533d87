// Stand-in for BrarovoExport.Core: the document types with their CSV headers and converters, the
// loader of the back office's documents and the saver of the CSV files.
namespace BrarovoExport.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Brarovo.Common;
    using Brarovo.Data;
    using Brarovo.Framework.Data;
    using Brarovo.UI.Common.BackgroundTask;

    public static class Csv1CDictionary
    {
        public static readonly Dictionary<ExternalDocumentType, String> DocTypeToHeader = new Dictionary<ExternalDocumentType, String>
        {
            { new ExternalDocumentType(1, "Приходная накладная"), "Номер накладной;Дата;Склад;Сумма" },
            { new ExternalDocumentType(2, "Расходная накладная"), "Номер накладной;Дата;Склад;Сумма" },
            { new ExternalDocumentType(3, "Акт списания"), "Номер акта;Дата;Склад;Сумма" }
        };

        public static readonly Dictionary<ExternalDocumentType, Csv1CConverter> DocTypeToConverter =
            DocTypeToHeader.ToDictionary(p => p.Key, p => new Csv1CConverter(p.Value));
    }

    public class Csv1CData
    {
        public Csv1CData(String header, List<String> rows)
        {
            Header = header;
            Rows = rows;
        }

        public String Header { get; private set; }
        public List<String> Rows { get; private set; }
    }

    /// <summary>
    /// Turns documents of one type into rows: number, date, store code and sum.
    /// </summary>
    public class Csv1CConverter
    {
        private readonly String header;

        public Csv1CConverter(String header)
        {
            this.header = header;
        }

        public Csv1CData Csv1CData { get; private set; }

        public void Update(List<Document> documents)
        {
            Csv1CData = new Csv1CData(header, documents.Select(d => String.Join(";", d.Number, d.Date.ToString("dd.MM.yyyy HH:mm"),
                d.Store.Code, d.Sum.ToString("0.00", CultureInfo.InvariantCulture))).ToList());
        }
    }

    public class ExportDocumentRecordWrapper
    {
        public ExternalDocumentType DocumentType { get; set; }
        public Document Export { get; set; }
    }

    public static class ExportDocumentRecordWrapperEx
    {
        public static Dictionary<ExternalDocumentType, List<T>> Convert<T>(IEnumerable<ExportDocumentRecordWrapper> records, Func<ExportDocumentRecordWrapper, T> select)
        {
            return records.GroupBy(r => r.DocumentType).ToDictionary(g => g.Key, g => g.Select(select).ToList());
        }
    }

    /// <summary>
    /// Loads the documents of the given types and stores that are dated in the interval.
    /// </summary>
    public class Csv1CLoader
    {
        private readonly Boolean allStores;
        private readonly DateInterval interval;
        private readonly List<ExternalDocumentType> docTypes;
        private readonly List<Store> stores;

        public Csv1CLoader(Boolean allStores, DateInterval interval, List<ExternalDocumentType> docTypes, List<Store> stores)
        {
            this.allStores = allStores;
            this.interval = interval;
            this.docTypes = docTypes;
            this.stores = stores;
        }

        public List<String> StoresWithEmptyCodes
        {
            get { return stores.Where(s => String.IsNullOrEmpty(s.Code)).Select(s => s.Name.Local).ToList(); }
        }

        public List<ExportDocumentRecordWrapper> GetDocuments(Boolean orderByDate, IWorkerState state)
        {
            var result = new List<ExportDocumentRecordWrapper>();
            foreach (var document in EntityManager.INSTANCE.GetAll<Document>())
            {
                if (state.CancellationPending)
                {
                    throw new OperationCanceledException("Загрузка документов отменена.");
                }

                var docType = docTypes.FirstOrDefault(t => t.Id == document.TypeId);
                if (docType != null && interval.Contains(document.Date) && (allStores || stores.Contains(document.Store)))
                {
                    result.Add(new ExportDocumentRecordWrapper { DocumentType = docType, Export = document });
                }
            }

            return orderByDate ? result.OrderBy(r => r.Export.Date).ToList() : result;
        }
    }

    /// <summary>
    /// Writes one file per document type, named from the pattern, with the header and the rows.
    /// </summary>
    public class Csv1CDataSaver
    {
        private const String DocumentTypePattern = "[DocumentType]";

        private readonly String path;
        private readonly String fileNamePattern;
        private readonly Encoding encoding;

        public Csv1CDataSaver(String path, String fileNamePattern, String encodingName)
        {
            this.path = path;
            this.fileNamePattern = fileNamePattern;
            encoding = Encoding.GetEncoding(encodingName);
            ExportedFilesInfoLog = new StringBuilder();
            Log = new StringBuilder();
        }

        public StringBuilder ExportedFilesInfoLog { get; private set; }
        public StringBuilder Log { get; private set; }

        public void ExportData(List<Tuple<ExternalDocumentType, Csv1CData>> data, DateInterval interval, IWorkerState state)
        {
            Log.AppendFormat("Выгрузка за {0:dd.MM.yy} - {1:dd.MM.yy} в {2}:", interval.From, interval.To, path);
            foreach (var item in data)
            {
                if (state.CancellationPending)
                {
                    throw new OperationCanceledException("Сохранение файлов отменено.");
                }

                var fileName = fileNamePattern.Replace(DocumentTypePattern, item.Item1.ToString()) + ".csv";
                File.WriteAllLines(System.IO.Path.Combine(path, fileName), new[] { item.Item2.Header }.Concat(item.Item2.Rows), encoding);
                ExportedFilesInfoLog.AppendLine(String.Format("{0}: {1} строк", fileName, item.Item2.Rows.Count));
                Log.AppendFormat(" {0}", fileName);
            }
        }
    }
}
