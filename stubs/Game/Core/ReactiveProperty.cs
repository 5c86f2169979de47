// Stand-in for UniRx's ReactiveProperty: a value holder.
namespace UniRx
{
    public partial class ReactiveProperty<T>
    {
        public T Value { get; set; }
    }
}
