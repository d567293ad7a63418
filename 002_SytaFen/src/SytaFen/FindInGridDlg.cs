using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace SytaFen
{
    /// <summary>
    /// Find text dialog for SQL results.
    /// </summary>
    public partial class FindInGridDlg : Form
    {
        // Ссылка на DataGridView для поиска текста
        Control m_Grid = null;
        // Оболочка для доступа к данным DataGrid 
        GridAccessor Grid;
        // Индексы текущей строки и колонки для поиска
        long CurRow;
        /// <summary>
        /// Row indexes are long while column indexes are int, and the bounds below follow the same
        /// types.
        /// </summary>
        int CurCol;
        // признак того, что поиск ведётся по произвольному тексту в первый раз
        bool FirstEntry;
        // Диапазон ячеек в котором проводится поиск, если он ограничен
        // null – весь диапазон
        CollectionBase searchRange;
        // Границы поиска
        long rMin, rMax;
        int cMin, cMax;

        public FindInGridDlg(Control grid)
        {
            InitializeComponent();

            // Focus goes to the text box so the user can type and press Enter at once.
            cbText.Select();

            // Нужно запомнить грид, т.к. к нему будут производиться обращения и после
            // закрытия диалога
            Grid = new GridAccessor(grid);
            m_Grid = grid;
            // The dialog is modeless and can outlive focus on the grid, so it listens for the
            // grid's disposal in order to close itself.
            m_Grid.Disposed += new EventHandler(Grid_Disposed);
            ResetSearch();

            // The constructor shows the form itself as a modeless window. Callers only create it.
            Show();
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void BtnFindAll_Click(object sender, EventArgs e)
        {
            Search(true);
        }

        private void BtnFind_Click(object sender, EventArgs e)
        {
            Search(false);
        }

        /// <summary>
        /// Производит поиск по кнопке Find или Find All
        /// </summary>
        /// <param name="findAll">Если true – то поиск для Find All,
        /// который идёт до конца; если false – то для Find</param>
        private void Search(bool findAll)
        {
            // Взять параметры поиска из состояния управляющих элементов
            bool wholeCell = chbWholeCell.Checked;
            bool caseSencs = chbCaseSens.Checked;
            bool rvs = rbBackward.Checked;

            // При первом входе вычислить переменные состояния для поиска
            if (FirstEntry)
            {
                // Диапазон поиска
                if (rbSelectedCells.Checked)
                {
                    // Поиск в выделенных ячейках
                    searchRange = Grid.SelectedCells;
                }
                else
                {
                    // поиск во всём гриде
                    searchRange = null;
                }

                // Границы поиска
                if (searchRange != null)
                {
                    Grid.GetSelRange(searchRange, out rMin, out rMax,
                        out cMin, out cMax);
                }
                rMin = 0;
                rMax = Grid.RowCount - 1;
                cMin = 1;
                cMax = Grid.ColCount;

                // Начальное положение
                if (rvs)
                {
                    // A backward pass starts at the last column of the last row and walks toward
                    // the first.
                    CurCol = cMax;
                    CurRow = rMax;
                }
                else
                {
                    CurCol = cMin;
                    CurRow = rMin;
                }
            }

            // Текст для поиска
            string searchStr = cbText.Text;
            // Returning here leaves FirstEntry untouched, so the next attempt still sets up the
            // range and start position afresh.
            if (searchStr.Length == 0)
            {
                MessageBox.Show("Text to search is not specified.",
                    "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // пользователь ещё не завершил ввод
                return;
            }

            // Добавить новый текст поиска в список
            if (FirstEntry)
            {
                // Removing first keeps the history free of duplicates and puts the latest text on
                // top.
                cbText.Items.Remove(searchStr);
                cbText.Items.Insert(0, searchStr);
            }

            // При поиске без учёта регистра и без регулярных выражений приводить
            // фразу к lower case для эффективности
            Regex regExpr = null;
            if (chbRegExpr.Checked)
            {
                // Multiline lets ^ and $ anchor at each line inside a multi-line cell value.
                RegexOptions rxo = RegexOptions.Multiline;
                if (!caseSencs)
                {
                    rxo |= RegexOptions.IgnoreCase;
                }

                try
                {
                    regExpr = new Regex(searchStr, rxo);
                }
                catch (ArgumentException ex)
                {
                    // An invalid pattern is shown to the user as a warning.
                    MessageBox.Show(ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            else
            {
                if (!caseSencs)
                {
                    // Both the search text and the cell text are lowered, so the plain comparison
                    // below ignores case.
                    searchStr = searchStr.ToLower();
                }
            }

            //Запускается цикл поиска, начиная с текущих координат (CurRow, CurCol)
            //searchRange хранит объекты класса GridCell
            CollectionBase foundCells = Grid.SelectedCells;
            // Each call starts with an empty set of matches, so Find All never counts hits from an
            // earlier pass.
            foundCells.Clear();
            while (CurRow >= rMin && CurRow <= rMax)
            {
                // Cells outside a restricted range are skipped, but the position still advances
                // past them below.
                bool fCellChosen = searchRange == null ||
                    Grid.IsSelected(searchRange, CurRow, CurCol);

                if (fCellChosen)
                {
                    string cellData = Grid.GetCellDataAsString(CurRow, CurCol);
                    if (regExpr != null)
                    {
                        Match tm = regExpr.Match(cellData);
                        // With whole-cell matching, the match must be as long as the cell. For
                        // example, "ab" in "abc" matches with length 2 against 3 and is rejected.
                        fCellChosen = tm.Success &&
                             (!wholeCell || tm.Length == cellData.Length);
                    }
                    else
                    {
                        if (!caseSencs)
                        {
                            // This must use the same lowering as the search text, or
                            // case-insensitive matches are missed.
                            cellData = cellData.ToLower();
                        }

                        if (wholeCell)
                        {
                            fCellChosen = cellData == searchStr;
                        }
                        else
                        {
                            fCellChosen = cellData.Contains(searchStr);
                        }
                    }

                    if (fCellChosen)
                    {
                        Grid.AddCell(foundCells, CurRow, CurCol);
                    }
                }

                // The position advances before the early return, so the next Find resumes from the
                // cell after the match instead of finding it again. For example, going forward
                // with cMin = 1 and cMax = 3, the cell after (row 0, col 3) is (row 1, col 1).
                if (rvs)
                {
                    CurCol--;
                    if (CurCol < cMin)
                    {
                        CurRow--;
                        CurCol = cMax;
                    }
                }
                else
                {
                    CurCol++;
                    if (CurCol > cMax)
                    {
                        CurRow++;
                        CurCol = cMin;
                    }
                }

                // Clearing FirstEntry keeps the range and position for the next Find. Any edit to
                // the text or options calls ResetSearch and starts a fresh pass.
                if (fCellChosen && !findAll)
                {
                    FirstEntry = false;

                    //выделить ячейку
                    Grid.SelectedCells = foundCells;

                    // завершить процесс
                    return;
                }
            }

            // Вышли из цикла – дошли до конца
            if (findAll && foundCells.Count > 0)
            {
                Grid.SelectedCells = foundCells;
                MessageBox.Show(string.Format("Found {0} entries.", foundCells.Count),
                    "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // A miss on the first pass means nothing matched at all. Otherwise earlier hits
                // were shown and this pass ran off the end of the range.
                if (FirstEntry)
                {
                    MessageBox.Show(string.Format("Search string '{0}' is not found.",
                        cbText.Text), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("Find reached the starting point",
                        "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            // по умолчанию сброс состояния
            ResetSearch();
        }

        /// <summary>
        /// Обработка нажатия клавиш в комбинированном боксе
        /// </summary>
        private void CbText_KeyDown(object sender, KeyEventArgs e)
        {
            // реагируем только на клавишу ENTER
            if (e.KeyCode == Keys.Enter)
            {
                // Эмулируем событие кнопки "Find"
                BtnFind_Click(sender, e);
            }
        }

        private void FindInGridDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (m_Grid != null)
            {
                // A new delegate with the same target and method compares equal, so this removes
                // the handler added in the constructor.
                m_Grid.Disposed -= new EventHandler(Grid_Disposed);
                m_Grid = null;
            }
        }

        /// <summary>
        /// Реакция на любое изменение в состоянии диалога
        /// </summary>
        private void DlgControl_Click(object sender, EventArgs e)
        {
            // При любом изменении состояния диалога – сбросить поиск в начальное положение
            ResetSearch();
        }

        //Грид был уничтожен, нужно закрыть диалог
        private void Grid_Disposed(object sender, EventArgs e)
        {
            // The field is cleared before Close, so FormClosed does not try to detach from a grid
            // that is already disposed.
            m_Grid = null;

            //закрыть диалог
            Close();
        }

        /// <summary>
        /// Процедура сброса состояния поиска в начальное положение
        /// </summary>
        private void ResetSearch()
        {
            // Обозначить начальное положение для поиска
            FirstEntry = true;
        }
    }
}
