/*
 * Drives a questionnaire screen for the object whose ID arrives through Shell navigation. Refresh
 * loads that object's questions from the question database, selects the first one, and the
 * SelectedQuery setter then rebuilds the radio option list and raises change notifications for
 * every derived display property. Question types behave differently: type 1 is answered by the
 * Yes/No commands, type 2 through the free-text property plus a completion command, and type 3 by
 * choosing one of the semicolon-separated options. Each answer is saved straight to the database
 * when it is given. BackDone blocks leaving the screen while mandatory type 1 or 2 questions are
 * unanswered.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selrorex.Models;
using selrorex.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Serilog;

namespace selrorex.ViewModels
{
    [QueryProperty(nameof(ObjectID), nameof(ObjectID))]
    public partial class QueryViewModel : BaseViewModelGen
    {
        /// <summary>
        /// Loaded question results. Refresh replaces the whole collection rather than editing it,
        /// so bindings must listen for a new instance.
        /// </summary>
        [ObservableProperty]
        ObservableCollection<QuestionResult> queries;

        /// <summary>
        /// Current index into Queries. Changing it raises notifications for the derived display
        /// properties, but this class never sets SelectedQuery from it.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PositionText))]
        [NotifyPropertyChangedFor(nameof(AnswerText))]
        [NotifyPropertyChangedFor(nameof(AnswerFreeText))]
        [NotifyPropertyChangedFor(nameof(IsAnswerVisible))]
        [NotifyPropertyChangedFor(nameof(IsAnswerYesNoVisible))]
        [NotifyPropertyChangedFor(nameof(IsAnswerFreeTextVisible))]
        [NotifyPropertyChangedFor(nameof(IsAnswerListVisible))]
        [NotifyPropertyChangedFor(nameof(IsMandatoryVisible))]
        int position;

        /// <summary>
        /// Changing the selection first rebuilds AnswerList through prepareRadioList, then notifies
        /// the derived properties, so a view reading them sees options for the new question.
        /// </summary>
        public QuestionResult SelectedQuery
        {
            get { return _selectedQuery; }
            set
            {
                _selectedQuery = value;
                OnPropertyChanged(nameof(SelectedQuery));
                prepareRadioList();
                OnPropertyChanged(nameof(AnswerText));
                OnPropertyChanged(nameof(AnswerFreeText));
                OnPropertyChanged(nameof(IsAnswerVisible));
                OnPropertyChanged(nameof(IsAnswerYesNoVisible));
                OnPropertyChanged(nameof(IsAnswerFreeTextVisible));
                OnPropertyChanged(nameof(IsAnswerListVisible));
                OnPropertyChanged(nameof(IsMandatoryVisible));
            }
        }

        /// <summary>
        /// Object name to Ask Questions about.
        /// </summary>
        public string ObjectID { get; set; }

        /// <summary>
        /// Shows the Yes/No buttons only for type 1 questions. The type 2 and type 3 properties
        /// below work the same way, so exactly one of the three is true when a question is
        /// selected.
        /// </summary>
        public bool IsAnswerYesNoVisible
        {
            get
            {
                if (SelectedQuery != null)
                {
                    if (SelectedQuery?.QuestionType == 1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsAnswerFreeTextVisible
        {
            get
            {
                if (SelectedQuery != null)
                {
                    if (SelectedQuery?.QuestionType == 2)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsAnswerListVisible
        {
            get
            {
                if (SelectedQuery != null)
                {
                    if (SelectedQuery?.QuestionType == 3)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsAnswerVisible
        {
            get
            {
                return ( SelectedQuery != null  &&  SelectedQuery.IsAnswered);
            }
        }

        /// <summary>
        /// True only for a mandatory question that has not been answered yet, e.g. mandatory and
        /// unanswered gives true, but mandatory and answered gives false.
        /// </summary>
        public bool IsMandatoryVisible
        {
            get { 
                if(SelectedQuery != null  &&  !SelectedQuery.IsAnswered &  SelectedQuery.IsMandatory == true)
                {
                    return true;
                }
                return false;
            }
        }

        public int QueriesCount
        {
            get {
                if (Queries != null)
                {
                    return Queries.Count;
                }
                return 0;                
            }
        }

        /// <summary>
        /// Only an answered type 1 question produces text: a fixed prefix followed by the stored
        /// "TAK" or "NIE". All other cases give an empty string.
        /// </summary>
        public string AnswerText
        {
            get
            {
                if (SelectedQuery?.QuestionType == 1)
                {
                    if (SelectedQuery.IsAnswered)
                    {
                        return "Zapisana odpowiedź: " + SelectedQuery.Answer;
                    }
                    else
                    {
                        return "";
                    }
                }
                return "";
            }            
        }

        /// <summary>
        /// Reads and writes the Answer of a type 2 question directly. Other types read as the fixed
        /// "!!!" text.
        /// </summary>
        public string AnswerFreeText
        {
            get
            {
                if(SelectedQuery?.QuestionType == 2)
                { 
                return SelectedQuery.Answer;
                }
                return "!!!";
            }
            // Typing only changes the in-memory answer. Nothing is saved or marked answered until
            // AnswerTextCompleted runs.
            set
            {
                if(SelectedQuery?.QuestionType == 2)
                {
                    SelectedQuery.Answer = value;
                    OnPropertyChanged(nameof(AnswerFreeText));
                }
             }
        }

        public string PositionText
        {
            get
            {
                if (Queries?.Count > 0 )
                {                    
                    // Position is zero-based, so with Position 0 and 5 queries the text reads
                    // "Pytanie 1 z 5".
                    return String.Format("Pytanie {0} z {1}", Position+1, Queries?.Count);
                }
                else
                {
                    return "Brak pytań";
                }
            }
        }
                
        /// <summary>
        /// Used by every command that loads or saves results.
        /// </summary>
        private readonly IQuestionDatabase questionDatabase;

        private QuestionResult _selectedQuery;

        public QueryViewModel(IQuestionDatabase questionDatabase)
        {
            this.questionDatabase = questionDatabase;
        }

        /// <summary>
        /// Options shown for a type 3 question. prepareRadioList keeps the same instance and
        /// refills it.
        /// </summary>
        [ObservableProperty]
        ObservableCollection<AnswerCollection> answerList;


        /// <summary>
        /// SelectedQuery must not be null here, or setting Answer throws. The answer and IsAnswered
        /// change in memory before the save.
        /// </summary>
        [RelayCommand()]
        async Task No()
        {
            SelectedQuery.Answer = "NIE";
            SelectedQuery.IsAnswered = true;
            // A save result other than 1 is only logged, so the in-memory answer remains set even
            // if the database row was not updated. Yes below follows the same pattern.
            if (await questionDatabase.SaveResultAsync(SelectedQuery) != 1)
            {
                Log.Warning("QuestionVM coś poszło nie tak - aktualizacja QuestionResult <> 1");
            }
            OnPropertyChanged(nameof(AnswerText));
            OnPropertyChanged(nameof(IsAnswerVisible));
            OnPropertyChanged(nameof(IsMandatoryVisible));
        }

        [RelayCommand()]
        async Task Yes()
        {
            SelectedQuery.Answer = "TAK";
            SelectedQuery.IsAnswered = true;
            if (await questionDatabase.SaveResultAsync(SelectedQuery) != 1)
            {
                Log.Warning("QuestionVM coś poszło nie tak - aktualizacja QuestionResult <> 1");
            }
            OnPropertyChanged(nameof(AnswerText));
            OnPropertyChanged(nameof(IsAnswerVisible));
            OnPropertyChanged(nameof(IsMandatoryVisible));
        }

        /// <summary>
        /// Stops at 0, so Previous on the first question does nothing.
        /// </summary>
        [RelayCommand()]
        void Previous()
        {
            if (Position > 0)
            {
                Position--;
            }
        }

        [RelayCommand()]
        void Next()
        {
            // With 5 queries, Position moves only while it is below 4. If Queries is null, the
            // lifted comparison is false and nothing moves.
            if (Position < Queries?.Count - 1)
            {
                Position++;
            }
        }

        /// <summary>
        /// Public so that page code can call it directly as well as through the generated command.
        /// </summary>
        [RelayCommand()]
        public async Task Refresh()
        {
            try
            {

                Log.Debug("[QueryVM.Refresh] ObjectID = {ObjectID}", ObjectID);
                // Loads every result for the current ObjectID. Position is not reset here.
                List<QuestionResult> loaded = await questionDatabase.GetItemsAsync(ObjectID, "");
                Queries = new ObservableCollection<QuestionResult> (loaded);
                // An empty list leaves SelectedQuery null, which turns every visibility property
                // false and makes PositionText show the no-questions text.
                if (Queries?.Count > 0)
                {
                    SelectedQuery = Queries?[0];                    
                }
                else
                {
                    SelectedQuery = null;
                }

                OnPropertyChanged(nameof(PositionText));
                OnPropertyChanged(nameof(QueriesCount));
                OnPropertyChanged(nameof(AnswerText));
                OnPropertyChanged(nameof(IsAnswerVisible));
                OnPropertyChanged(nameof(IsAnswerYesNoVisible));
                OnPropertyChanged(nameof(IsAnswerFreeTextVisible));
                OnPropertyChanged(nameof(IsAnswerListVisible));
                OnPropertyChanged(nameof(IsMandatoryVisible));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Query.Refresh");
            }
            finally
            {
                // Runs on success and on failure, so the refresh indicator inherited from the base
                // class always stops.
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Marks a type 2 question answered and saves it only when the typed text is not blank.
        /// Whitespace-only input leaves it unanswered.
        /// </summary>
        [RelayCommand()]
        async Task AnswerTextCompleted()
        {
            if(SelectedQuery?.QuestionType == 2)
            {
                if(!string.IsNullOrWhiteSpace(SelectedQuery?.Answer))
                {
                    SelectedQuery.IsAnswered = true;
                    if (await questionDatabase.SaveResultAsync(SelectedQuery) != 1)
                    {
                        Log.Warning("QuestionVM FreeText coś poszło nie tak - aktualizacja QuestionResult <> 1");
                    }
                    OnPropertyChanged(nameof(IsAnswerVisible));
                    OnPropertyChanged(nameof(IsMandatoryVisible));
                }
            }
        }

        /// <summary>
        /// Called from the SelectedQuery setter. It creates the collection once, then clears and
        /// refills it for each selection, so non-list questions end up with an empty list.
        /// </summary>
        private void prepareRadioList()
        {
            try
            {
                if (AnswerList == null)
                {
                    AnswerList = new ObservableCollection<AnswerCollection>();
                }
                AnswerList.Clear();
                if (SelectedQuery?.QuestionType == 3)
                {
                    // Empty pieces are dropped, e.g. "A;B;;C" gives A, B, C. A null option string
                    // leaves the list empty.
                    string[] ans = SelectedQuery.AnswerList?.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (ans != null && ans.Length > 0)
                    {
                        foreach (string a in ans)
                        {
                            AnswerCollection answer = new AnswerCollection();
                            answer.TextValue = a;
                            // An option is pre-checked only when its text exactly equals the saved
                            // answer of an answered question.
                            if (SelectedQuery.IsAnswered && SelectedQuery.Answer == a)
                            {
                                answer.Checked = true;
                            }
                            else
                            {
                                answer.Checked = false;
                            }
                            AnswerList.Add(answer);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "prepareRadioList");
            }
            // Raised even after a logged exception, so the view refreshes to whatever options were
            // added.
            OnPropertyChanged(nameof(AnswerList));
        }

        /// <summary>
        /// Reads whichever option the view has checked in AnswerList and saves its text as the
        /// answer.
        /// </summary>
        [RelayCommand()]
        async Task RadioButtonChanged()
        {
            try 
            { 
                if (SelectedQuery?.QuestionType == 3)
                {
                    if(AnswerList?.Count() > 0)
                    {
                        // If several options are checked, the first in list order wins. If none is
                        // checked, nothing is saved.
                        AnswerCollection selected = AnswerList.Where(a => a.Checked == true).FirstOrDefault();
                        if (selected != null)
                        {
                            SelectedQuery.Answer = selected.TextValue;
                            SelectedQuery.IsAnswered = true;
                            if (await questionDatabase.SaveResultAsync(SelectedQuery) != 1)
                            {
                                Log.Warning("QuestionVM AnswerList coś poszło nie tak - aktualizacja QuestionResult <> 1");
                            }
                            OnPropertyChanged(nameof(IsAnswerVisible));
                            OnPropertyChanged(nameof(IsMandatoryVisible));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "RadioButtonChanged");
            }
        }

        [RelayCommand()]
        async Task BackDone()
        {
            // Nothing to check until the questions are loaded.
            if (Queries == null) return;
            // Only types 1 and 2 are checked, so a mandatory type 3 question does not block
            // leaving.
            List<QuestionResult> unanswered = Queries.Where(q => q.QuestionType < 3 && q.IsMandatory && q.IsAnswered == false).ToList();
            int cnt = unanswered.Count();
            if(cnt > 0)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Ankieta", $"Brak wymaganych odpowiedzi na {cnt} pytań", "OK");
                // Jumps the selection to the first unanswered mandatory question. Position is not
                // changed, so PositionText keeps its old value.
                SelectedQuery = unanswered[0];
                return;
            }
            // Navigates back one level and passes QuestionDone=true to the previous page's query
            // properties.
            await Shell.Current.GoToAsync("..?QuestionDone=true");
        }

        /// <summary>
        /// Explains the mandatory marker shown while IsMandatoryVisible is true.
        /// </summary>
        [RelayCommand()]
        async Task TapMandatory()
        {
            await Shell.Current.DisplayAlert("Ankieta", "To pytanie jest wymagane.", "OK");
        }


    }

    /// <summary>
    /// One radio option built by prepareRadioList: the option text and whether the view shows it as
    /// checked.
    /// </summary>
    public class AnswerCollection
    {
        public string TextValue { get; set; }
        public bool Checked { get; set; }
    }

}
