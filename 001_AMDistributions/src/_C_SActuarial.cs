/*
 * Sums cumulative survival probabilities over a single row or column of mortality rates qx to get
 * a curtate life expectancy. Each rate is first scaled by coeff and capped at ceil.
 */
namespace AM.Distributions {
    public class _C_SActuarial {
        public static object MM_LifeExp(double[,] qxGrid, double coeff, double ceil, double interpol = 0) {
            // A single-column grid, 1x1 included, is read down column 0; otherwise the rates are
            // read across row 0.
            bool isColumn = qxGrid.GetUpperBound(1) <= 0;
            int count = qxGrid.GetUpperBound((isColumn ? 0 : 1)) + 1;
            double survival = 1;
            double total = 0;
            for (int i = 0; i < count; i++) {
                double qx;
                if (isColumn) {
                    qx = System.Math.Min(coeff * qxGrid[i, 0], ceil);
                } else {
                    qx = System.Math.Min(coeff * qxGrid[0, i], ceil);
                }
                if (!(interpol == 0)) {
                    if (i == 0) {
                        // With interpolation, step 0 applies only the half-year factor sqrt(1-q0),
                        // and each later step applies sqrt(1-qi)*sqrt(1-q(i-1)). For q = 0.1 and
                        // 0.2, survival goes 0.9487 then 0.8050, for a total of 1.7537.
                        survival *= System.Math.Pow(1 - qx, 0.5);
                    } else {
                        double qxPrev;
                        if (isColumn) {
                            qxPrev = System.Math.Min(coeff * qxGrid[System.Math.Min(i - 1, qxGrid.GetUpperBound(0)), 0]
                                                  , ceil);
                        } else {
                            qxPrev = System.Math.Min(coeff * qxGrid[0, System.Math.Min(i - 1, qxGrid.GetUpperBound(1))]
                                                  , ceil);
                        }
                        survival *= System.Math.Pow(1 - qx, 0.5) * System.Math.Pow(1 - qxPrev, 0.5);
                    }
                } else {
                    // Without interpolation the same rates give survival 0.9 then 0.72, for a
                    // total of 1.62.
                    survival *= 1 - qx;
                }
                total += survival;
            }
            return total;
        }
    }
}
