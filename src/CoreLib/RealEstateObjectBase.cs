/*
 * Abstract base for a real-estate record whose data is held as plain string fields, which it
 * renders as labelled key/value pairs or as "label: value" lines. GetProperties builds a fixed
 * list of labels, merges some fields into one composite entry, and drops entries whose value is
 * null or empty. GetPropertyLines formats that list, and both methods are virtual. Assign and
 * Evaluate let derived classes fill fields from a getter, storing an error text instead of letting
 * an exception escape.
 */
using Mustache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Seldevel;

namespace CoreLib
{
    public abstract class RealEstateObjectBase
    {
        public string TypeId;

        public string RecordRef;

        public string ParentRef;

        public string CurrentRecordRef;

        public string Purpose;

        public string PermittedUse;

        public string PurposeDetail;

        public string PermittedUseDetail;

        public string CadastralNumber;

        public string Area;

        public string AreaFrom;

        public string AreaTo;

        public string OtherNumbers;

        public string Name;

        public string Address;

        public string CadastralValue;

        public string CadastralValueDate;

        public string RecordStatus;

        public string ComplexRecordRef;

        public string ComplexCadastralNumber;

        public string AccessCategory;

        public string Share;

        public string Quantity;

        public string ComplexCode;

        public string ParkingSpaceCode;

        public List<string> ExtraLines;

        protected RealEstateObjectBase()
        {
        }

        public virtual List<KeyValuePair<string, string>> GetProperties()
        {
            var l = new List<KeyValuePair<string, string>>();
            l.Add(new KeyValuePair<string, string>("Типизирующий", TypeId));
            l.Add(new KeyValuePair<string, string>("Ссылка на запись", RecordRef));
            l.Add(new KeyValuePair<string, string>("Ссылка на вышестоящий объект", ParentRef));
            l.Add(new KeyValuePair<string, string>("Ссылка на актуальную запись", CurrentRecordRef));
            l.Add(new KeyValuePair<string, string>("Кадастровый (или условный) номер", $"{CadastralNumber}"));
            // Composite entries like this one are never empty. With all three fields null the
            // value is " [ - ]", so the final filter always keeps them.
            l.Add(new KeyValuePair<string, string>("Площадь", string.Format("{0} [{1} - {2}]", Area, AreaFrom, AreaTo)));
            l.Add(new KeyValuePair<string, string>("Назначение, разрешенное использование", string.Format("{0} -> {1}, {2}, {3}", Purpose, PurposeDetail, PermittedUse, PermittedUseDetail)));
            l.Add(new KeyValuePair<string, string>("Наименование", Name));
            l.Add(new KeyValuePair<string, string>("Адрес", Address));
            l.Add(new KeyValuePair<string, string>("Кадастровая стоимость", CadastralValue));
            l.Add(new KeyValuePair<string, string>("дата", CadastralValueDate));
            l.Add(new KeyValuePair<string, string>("статус записи", RecordStatus));
            l.Add(new KeyValuePair<string, string>("Иные номера", OtherNumbers));
            l.Add(new KeyValuePair<string, string>("Кадастровый номер ЕНК", string.Format("{0} -> {1}", ComplexCadastralNumber, ComplexRecordRef)));
            l.Add(new KeyValuePair<string, string>("категория доступа", AccessCategory));
            l.Add(new KeyValuePair<string, string>("доля", Share));
            l.Add(new KeyValuePair<string, string>("количество", Quantity));
            l.Add(new KeyValuePair<string, string>("Шифр единого недвижимого комплекса", ComplexCode));
            l.Add(new KeyValuePair<string, string>("Шифр машино-места в пределах единого недвижимого комплекса", ParkingSpaceCode));
            // Only simple values that are null or empty drop out, and the order of the list above
            // is kept.
            return l.Where(p => !string.IsNullOrEmpty(p.Value)).ToList();
        }

        public virtual List<string> GetPropertyLines()
        {
            // Each pair becomes "label: value", so a pair with key "Адрес" and value "X" gives
            // "Адрес: X".
            return GetProperties().Select(p => string.Format("{0}: {1}", p.Key, p.Value)).ToList();
        }

        protected
           void
Assign(ref string target, Func<string> getter, Func<Exception, string> onError = null)
        {
            // Stores whatever Evaluate returns, so the field gets either the getter's value or an
            // error text.
            target = Evaluate(getter, onError);
        }

        protected string Evaluate(Func<string> getter, Func<Exception, string> onError = null)
        {
            try
            {
                // The getter's own result, null included, is returned unchanged.
                return getter();
            }
            catch (Exception ex)
            {
                // The handler gets the first chance to turn the exception into text. If it is
                // missing or throws itself, the exception message is used, so exceptions from the
                // getter or the handler never leave Evaluate.
                if (onError != null)
                {
                    try { return onError(ex); }
                    catch { }
                }
                return ex.Message;
            }
        }
    }
}
