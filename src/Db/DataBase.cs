using System.Collections.Generic;

namespace Inventory.Db
{
    /// <summary>
    /// Access to the document store.
    /// </summary>
    public interface IDataBase
    {
        /// <summary>
        /// Соединение с БД успешно
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// Выполнялась ли проверка Connect и была ли она успешной
        /// </summary>
        bool IsDbOk { get; }
        /// <summary>
        /// Получение информации о документе
        /// </summary>
        /// <param name="docID">ID документа</param>
        /// <returns></returns>
        BookData GetDocInfo(string docID);
        /// <summary>
        /// Запрос последнего состояния документа
        /// </summary>
        /// <param name="docID"></param>
        /// <returns></returns>
        string GetDocState(string docID);
        /// <summary>
        /// Отключение от БД
        /// </summary>
        bool Disconnect();
        /// <summary>
        /// Подключение к БД
        /// </summary>
        bool Connect();
    }

    /// <summary>
    /// Receives a set of document identifiers.
    /// </summary>
    public delegate void UserBooksHandler(IEnumerable<string> els);
}
