/*
 * Holds one header item as rows, each paired with the words of that row that belong to the item,
 * and flattens them into a plain word list on request.
 */
using System.Collections.Generic;

namespace CalvaTo.FileParsers.Document.Models
{
    public class DocumentHeaderItem
    {
        public List<(DocumentRow row, List<DocumentWord> words)> ItemInfo { get; private set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public List<(DocumentRow row, List<DocumentWord> words)> Words { get; set; }

        public DocumentHeaderItem(List<(DocumentRow row, List<DocumentWord> words)> itemInfo)
        {
            ItemInfo = itemInfo;
        }

        /// <summary>
        /// Возвразает слова текущего элемался.
        /// </summary>
        public List<DocumentWord> GetItemWords()
        {
            // Concatenates the word lists in ItemInfo order into a new list, ignoring the rows.
            List<DocumentWord> itemWords = new List<DocumentWord>();
            foreach ((DocumentRow row, List<DocumentWord> words) item in ItemInfo)
            {
                itemWords.AddRange(item.words);
            }
            return itemWords;
        }
    }
}
